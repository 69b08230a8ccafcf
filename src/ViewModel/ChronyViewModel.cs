/*
 * Exposes chrony time-sync settings to a view as reactive properties. System-wide flags and the
 * clock sync values come from the Context.Instance singleton. Polling, server role, Linux flag and
 * host are synced two-way with the ChronyModel passed to the constructor. HasError merges the
 * validation state of Host and TimeSyncTimeout and reports true while either one is invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using ConfigEditor.Model;


using Microsoft.Win32;

using NJsonSchema;

using Reactive.Bindings;
using Reactive.Bindings.Extensions;

using Validation = ConfigEditor.Model.Validations;

namespace ConfigEditor.ViewModel
{
    public class ChronyViewModel
    {
        public ReactiveProperty<DeviceType> DeviceType { get; private set; }

        public ReactiveProperty<bool> IsSystemMode { get; private set; }

        public ReactiveProperty<bool> IsExistCertificateBroker { get; private set; }

        public ReactiveProperty<bool> TimeSync { get; private set; }

        public ReactiveProperty<string> TimeSyncTimeout { get; private set; }

        public ReactiveProperty<bool> IsLocal { get; private set; }

        public ReactiveProperty<bool> IsServer { get; private set; }

        public ReactiveProperty<bool> IsLinux { get; private set; }

        public ReactiveProperty<string> Host { get; private set; }

        private ReactiveProperty<bool> _hasError = null;

        public ReactiveProperty<bool> HasError
        {
            get
            {
                // Built on first read and cached in _hasError, so every later read returns the
                // same property. It is true while the latest error flag of any listed field is
                // true.
                return this._hasError ?? (this._hasError = new List<IObservable<bool>>()
                    {
                        Host.ObserveHasErrors
                        , TimeSyncTimeout.ObserveHasErrors
                    }
                    .CombineLatest(x => x.Any(y => y))
                    .ToReactiveProperty());
            }
        }

        private ChronyModel _model = null;

        public ChronyViewModel(ChronyModel model)
        {
            _model = model;

            // システム設定
            DeviceType = Context.Instance.ObserveProperty(x => x.DeviceType).ToReactiveProperty();
            // DeviceType and IsSystemMode only follow Context changes; values set on them in the
            // view are not written back to Context.
            IsSystemMode = Context.Instance.ObserveProperty(x => x.IsSystemMode).ToReactiveProperty();
            IsExistCertificateBroker = Context.Instance.ObserveProperty(x => x.IsExistCertificateBroker).ToReactiveProperty();
            // Each value this property takes is passed to
            // Context.Instance.OnChangeIsExistCertificateBroker, starting with the current value
            // that ReactiveProperty replays on subscribe.
            IsExistCertificateBroker.Subscribe(b =>
            {
                Context.Instance.OnChangeIsExistCertificateBroker(b);
            });
            // クロックの同期情報
            TimeSync = Context.Instance.ToReactivePropertyAsSynchronized(m => m.TimeSync);
            // The timeout is shown as text and converted with uint.Parse when written back to
            // Context.Instance.TimeSyncTimeout. UIntValidation marks unsuitable text as an error.
            TimeSyncTimeout = Context.Instance.ToReactivePropertyAsSynchronized(m => m.TimeSyncTimeout, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true).SetValidateNotifyError(x => Validation.UIntValidation(x));
            // Chrony設定
            IsLocal = _model.ToReactivePropertyAsSynchronized(m => m.IsDefaultPolling);
            IsServer = _model.ToReactivePropertyAsSynchronized(m => m.IsServer);
            IsLinux = _model.ToReactivePropertyAsSynchronized(m => m.IsLinux);
            // Host must be non-empty; an empty host raises an error flag and is not copied into
            // the model.
            Host = _model.ToReactivePropertyAsSynchronized(m => m.Host, ignoreValidationErrorValue: true).SetValidateNotifyError(x => Validation.StringNotEmptyValidation(x));
        }
    }
}
