using System;
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace ConfigEditor.Model
{
    /// <summary>
    /// The session's state shared by the models and view models: what was read, whether it may be
    /// edited, and system mode.
    /// </summary>
    public class Context : ObservableObject
    {
        public static Context Instance { get; } = new Context();

        private Context() { }

        /// <summary>パスワードダイアログ</summary>
        public Func<bool> ShowPasswordDialog { get; set; }

        private bool _canEdited;
        public bool CanEdited
        {
            get => _canEdited;
            set => SetProperty(ref _canEdited, value);
        }

        private DeviceType _deviceType = new DeviceType();
        public DeviceType DeviceType
        {
            get => _deviceType;
            set => SetProperty(ref _deviceType, value);
        }

        private bool _isAuthenticated;
        public bool IsAuthenticated
        {
            get => _isAuthenticated;
            set => SetProperty(ref _isAuthenticated, value);
        }

        private bool _isSystemMode;
        public bool IsSystemMode
        {
            get => _isSystemMode;
            set => SetProperty(ref _isSystemMode, value);
        }

        private bool _timeSync = true;
        public bool TimeSync
        {
            get => _timeSync;
            set => SetProperty(ref _timeSync, value);
        }

        private uint _timeSyncTimeout;
        public uint TimeSyncTimeout
        {
            get => _timeSyncTimeout;
            set => SetProperty(ref _timeSyncTimeout, value);
        }

        private bool _isExistCertificateBroker;
        public bool IsExistCertificateBroker
        {
            get => _isExistCertificateBroker;
            set => SetProperty(ref _isExistCertificateBroker, value);
        }

        /// <summary>
        /// システムモードを切り替える。未認証ならパスワードを確認してから切り替える
        /// </summary>
        public void SwitchSystemMode()
        {
            if (IsSystemMode)
            {
                IsSystemMode = false;
                return;
            }
            if (!IsAuthenticated)
            {
                // A missing or cancelled dialog leaves system mode off.
                if (ShowPasswordDialog?.Invoke() != true) { return; }
                IsAuthenticated = true;
            }
            IsSystemMode = true;
        }

        /// <summary>
        /// A broker that uses certificate files needs the device's clock right to check them, so
        /// time sync is turned on.
        /// </summary>
        public void OnChangeIsExistCertificateBroker(bool exists)
        {
            if (exists)
            {
                TimeSync = true;
            }
        }
    }
}
