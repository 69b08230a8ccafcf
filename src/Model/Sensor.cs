/*
 * Bindable per-sensor settings: an ID, a display name, an acceleration threshold, three
 * illuminance thresholds, an individual-settings flag, a no-communication timeout and a Modbus
 * port. Setters go through SetProperty and raise PropertyChanged only on change. None of them
 * checks the ranges given in the doc comments.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace ConfigEditor.Model
{
    public class Sensor : ObservableObject
    {
        private string _sensorID;
        /// <summary>
        /// センサーID（自動取得）
        /// </summary>
        public string SensorID
        {
            get => _sensorID;
            set => SetProperty(ref _sensorID, value);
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

        private float _accThreshold = 0.015f;
        /// <summary>
        /// 加速度閾値
        /// </summary>
        public float AccThreshold
        {
            get => _accThreshold;
            set => SetProperty(ref _accThreshold, value);
        }

        /// <summary>
        /// Defaults 600, 400 and 200 step down from first to third, and each lies inside its
        /// documented range (500–1500, 300–1000, 100–500). Nothing here keeps the three ordered
        /// once one is edited.
        /// </summary>
        private uint _illuminanceThresholdFirst = 600;
        /// <summary>
        /// 照度闘値1（500〜1500）
        /// </summary>
        public uint IlluminanceThresholdFirst
        {
            get => _illuminanceThresholdFirst;
            set => SetProperty(ref _illuminanceThresholdFirst, value);
        }

        private uint _illuminanceThresholdSecond = 400;
        /// <summary>
        /// 照度闘値2（300〜1000）
        /// </summary>
        public uint IlluminanceThresholdSecond
        {
            get => _illuminanceThresholdSecond;
            set => SetProperty(ref _illuminanceThresholdSecond, value);
        }

        private uint _illuminanceThresholdThird = 200;
        /// <summary>
        /// 照度闘値3（100〜500）
        /// </summary>
        public uint IlluminanceThresholdThird
        {
            get => _illuminanceThresholdThird;
            set => SetProperty(ref _illuminanceThresholdThird, value);
        }

        /// <summary>
        /// A bool here, while the doc comment names two text values; this class does no conversion
        /// between them.
        /// </summary>
        private bool _isUsedIndividual;
        /// <summary>
        /// 個別設定使用有無（“use” /“ un_use”）
        /// </summary>
        public bool IsUsedIndividual
        {
            get => _isUsedIndividual;
            set => SetProperty(ref _isUsedIndividual, value);
        }

        /// <summary>
        /// The default of 60 equals the documented minimum, but the setter still accepts smaller
        /// values, zero included.
        /// </summary>
        private uint _disconnectThreshold = 60;
        /// <summary>
        /// 無通信タイムアウト時間（60~）
        /// </summary>
        public uint DisconnectThreshold
        {
            get => _disconnectThreshold;
            set => SetProperty(ref _disconnectThreshold, value);
        }

        /// <summary>
        /// Default 8502, different from SensorGateway's 8601 default.
        /// </summary>
        private uint _modbusPort = 8502;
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
}
