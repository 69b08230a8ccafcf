/*
 * Bindable gateway entry holding an ID, a display name, a Modbus port and a selection flag, plus
 * an empty EditSensorGatewayModel class. Setters raise PropertyChanged only when a value changes.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace ConfigEditor.Model
{
    public class SensorGateway : ObservableObject
    {

        private string _gatewayID;
        /// <summary>
        /// ゲートウェイID（自動取得）
        /// </summary>
        public string GatewayID
        {
            get => _gatewayID;
            set => SetProperty(ref _gatewayID, value);
        }

        private string _displayName;
        /// <summary>
        /// 表示名
        /// </summary>
        public string DisplayName
        {
            get => _displayName;
            set => SetProperty(ref _displayName, value);
        }

        /// <summary>
        /// Defaults to 8601 rather than Sensor's 8502; any uint is accepted.
        /// </summary>
        private uint _modbusPort = 8601;
        /// <summary>
        /// Modbus Port番号
        /// </summary>
        public uint ModbusPort
        {
            get => _modbusPort;
            set => SetProperty(ref _modbusPort, value);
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

    /// <summary>
    /// Has no members; MainModel only creates and holds one instance.
    /// </summary>
    public class EditSensorGatewayModel : ObservableObject
    {
    }
}
