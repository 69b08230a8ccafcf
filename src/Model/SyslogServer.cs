/*
 * Bindable syslog destination: Host starts null, Port starts at 5555, and IsSelected tracks list
 * selection. Each setter raises PropertyChanged only on a real change.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace ConfigEditor.Model
{
    public class SyslogServer : ObservableObject
    {
        private string _host;
        /// <summary>
        /// ホスト
        /// </summary>
        public string Host
        {
            get => _host;
            set => SetProperty(ref _host, value);
        }

        /// <summary>
        /// The default applies only to new instances; the setter takes any uint without a range
        /// check.
        /// </summary>
        private uint _port = 5555;
        /// <summary>
        /// ポート番号
        /// </summary>
        public uint Port
        {
            get => _port;
            set => SetProperty(ref _port, value);
        }

        private bool _isSelected;
        /// <summary>
        /// 選択されたか
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
