/*
 * Holds the editable contents of the sensor configuration JSON file for UI binding: two top-level
 * numbers plus observable lists of sensors and gateways. The static read path parses the file into
 * a new model and keeps the whole parsed dictionary in PconvConfig. The write path overwrites only
 * the keys this class manages in that dictionary, so any other keys are written back unchanged.
 * The add, edit and delete methods change the collections only when a UI callback returns true,
 * and a missing callback counts as a cancel.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;


namespace ConfigEditor.Model
{
    public class PconvModel : ObservableObject
    {

        /// <summary>
        /// This one name is used for the file in the config directory, for the fallback template in
        /// the resources directory, and for the entry added to the failure lists.
        /// </summary>
        private static readonly string pconvConfigName = "sensors.json";

        /// <summary>
        /// These are the JSON key names. The sensor and gateway displayName and modbusPort keys
        /// share the same strings but are kept as separate fields.
        /// </summary>
        private static readonly string defaultDisconnectThreshold = "defaultDisconnectThreshold";
        private static readonly string pconvModbusPort = "pconvModbusPort";
        private static readonly string sensorList = "sensorList";
        private static readonly string gatewayList = "gatewayList";

        private static readonly string sensorId = "sensorId";
        private static readonly string sensorDisplayName = "displayName";
        private static readonly string sensorAccThreshold = "accThreshold";
        private static readonly string sensorSignalIlluminanceThresholds = "signalIlluminanceThresholds";
        private static readonly string sensorDisconnectThreshold = "disconnectThreshold";
        private static readonly string sensorModbusPort = "modbusPort";

        private static readonly string gatewayId = "gatewayId";
        private static readonly string gatewayDisplayName = "displayName";
        private static readonly string gatewayModbusPort = "modbusPort";

        #region プロパティ定義部

        // Modbusポート番号
        private uint _pconvModbusPort = 8600;
        public uint PconvModbusPort
        {
            get => _pconvModbusPort;
            set => SetProperty(ref _pconvModbusPort, value);
        }

        // Distance判定しきい値初期値
        private uint _defaultDisconnectThreshold = 60;
        public uint DefaultDisconnectThreshold
        {
            get => _defaultDisconnectThreshold;
            set => SetProperty(ref _defaultDisconnectThreshold, value);
        }

        // 測域センサ設定
        private ObservableCollection<Sensor> _sensors = new ObservableCollection<Sensor>();
        public ObservableCollection<Sensor> Sensors
        {
            get => _sensors;
            set => SetProperty(ref _sensors, value);
        }

        // パーティションコントローラ設定
        private ObservableCollection<SensorGateway> _sensorGateways = new ObservableCollection<SensorGateway>();
        public ObservableCollection<SensorGateway> SensorGateways
        {
            get => _sensorGateways;
            set => SetProperty(ref _sensorGateways, value);
        }

        // パーティションセンサ 読込した値
        public Dictionary<string,object> PconvConfig { get; set; }


        #endregion

        // コールバック
        public Func<Sensor, IEnumerable<Sensor>, bool> ShowSensorDialog { get; set; }
        public Func<SensorGateway, IEnumerable<SensorGateway>, bool> ShowSensorGatewayDialog { get; set; }
        public Func<string, bool> ShowConfirmMessageBox { get; set; }

        public void AddSensor()
        {
            var candidate = new Sensor();
            // The sensor is appended only when the dialog accepts it; a cancel or an unset
            // callback leaves Sensors unchanged.
            if (OnShowSensorDialog(candidate) == false)
            {
                return;
            }
            Sensors.Add(candidate);
        }

        public void EditSensor()
        {
            Sensor sensor;
            try
            {
                // GetSelectedSensor throws unless exactly one sensor is selected, so zero or
                // two-plus selections both surface as this single user-facing message.
                sensor = GetSelectedSensor();
            }
            catch (Exception)
            {
                throw new ApplicationException("編集するセンサー情報を1つ選択してください。");
            }

            var candidate = new Sensor();
            // The dialog receives a separate Sensor instance, so the listed sensor is not the
            // object being edited. Properties are copied back only after the dialog returns true.
            AppHelper.CopyProperties(sensor, candidate);
            if (OnShowSensorDialog(candidate) == false)
            {
                return;
            }
            AppHelper.CopyProperties(candidate, sensor);
        }

        public void DeleteSensor()
        {
            IEnumerable<Sensor> targetSensors;
            try
            {
                // This throws only when nothing is selected; any number of selected sensors from
                // one upward is accepted for deletion.
                targetSensors = GetSelectedSensors();
            }
            catch (Exception)
            {
                throw new ApplicationException("削除するセンサー情報を選択してください。");
            }

            if (OnShowConfirmMessageBox("選択されたセンサー情報を削除します。" + Environment.NewLine + "よろしいですか？") == false)
            {
                return;
            }
            // Deletion happens only after the confirmation callback returns true.
            AppHelper.DeleteCollectionElement(Sensors, targetSensors);
        }

        public void AddSensorGateway()
        {
            var candidate = new SensorGateway();
            if (OnShowSensorGatewayDialog(candidate) == false)
            {
                return;
            }
            SensorGateways.Add(candidate);
        }

        public void EditSensorGateway()
        {
            SensorGateway sensorGw;
            try
            {
                sensorGw = GetSelectedSensorGW();
            }
            catch (Exception)
            {
                throw new ApplicationException("編集するゲートウェイ情報を1つ選択してください。");
            }

            var candidate = new SensorGateway();
            AppHelper.CopyProperties(sensorGw, candidate);
            if (OnShowSensorGatewayDialog(candidate) == false)
            {
                return;
            }
            AppHelper.CopyProperties(candidate, sensorGw);
        }

        public void DeleteSensorGateway()
        {
            IEnumerable<SensorGateway> targetSensorGWs;
            try
            {
                targetSensorGWs = GetSelectedSensorGWs();
            }
            catch (Exception)
            {
                throw new ApplicationException("削除するゲートウェイ情報を選択してください。");
            }
            if (OnShowConfirmMessageBox("選択されたゲートウェイ情報を削除します。" + Environment.NewLine + "よろしいですか？") == false)
            {
                return;
            }
            AppHelper.DeleteCollectionElement(SensorGateways, targetSensorGWs);
        }

        /// <summary>
        /// Read failures never propagate from here. They are logged, the file name is added to
        /// failedReadConfigs, and a default model is returned with port 8600, threshold 60, empty
        /// lists and a null PconvConfig.
        /// </summary>
        public static PconvModel ReadConfig(string configDir, List<string> failedReadConfigs)
        {
            var model = new PconvModel();

            try
            {
                model = PconvModel.ReadPconvConfig(Path.Combine(configDir, pconvConfigName));
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message, ex);
                failedReadConfigs.Add(pconvConfigName);
            }
            return model;
        }
        public static PconvModel ReadPconvConfig(string configPath)
        {
            // FileMode.Open throws when the file does not exist. ReadConfig catches that case like
            // any other read error.
            using (var stream = new FileStream(configPath, FileMode.Open, FileAccess.Read))
            {
                return ReadPconvConfig(stream);
            }
        }
        internal static PconvModel ReadPconvConfig(Stream stream)
        {
            var pconv = new PconvModel();
            // With object as the value type, Newtonsoft yields integers as long, JSON arrays as
            // JArray and strings as string. The dynamic casts below rely on this, converting for
            // example a long 60 to uint 60 at runtime. A missing required key throws
            // KeyNotFoundException.
            var sensorConfig = JsonConvert.DeserializeObject<Dictionary<string, object>>(new StreamReader(stream).ReadToEnd());

            pconv.DefaultDisconnectThreshold = (uint)(dynamic)sensorConfig[defaultDisconnectThreshold];
            pconv.PconvModbusPort = (uint)(dynamic)sensorConfig[pconvModbusPort];

            (sensorConfig[sensorList] as JArray).Select(x => x.ToObject<Dictionary<string, object>>()).ToList()
                .ForEach(x => pconv.Sensors.Add(PconvModel.FromDictSensor(x)));

            (sensorConfig[gatewayList] as JArray).Select(x => x.ToObject<Dictionary<string, object>>()).ToList()
                .ForEach(x => pconv.SensorGateways.Add(PconvModel.FromDictSensorGW(x)));

            // The whole dictionary is kept, including keys this class does not model, so they
            // survive a later write.
            pconv.PconvConfig = sensorConfig;

            return pconv;
        }
        private static Sensor FromDictSensor(Dictionary<string, object> dict)
        {
            var sensor = new Sensor();

            sensor.SensorID = (string)(dynamic)dict[sensorId];
            sensor.DisplayName = (string)(dynamic)dict[sensorDisplayName];
            // The dynamic cast accepts both integral JSON values such as 1 (long) and fractional
            // ones such as 0.5 (double).
            sensor.AccThreshold = (float)(dynamic)dict[sensorAccThreshold];

            // This value is a JArray. Only its first three elements are read, in the order first,
            // second, third, and an array with fewer than three elements throws.
            dynamic thresholds = dict[sensorSignalIlluminanceThresholds];
            sensor.IlluminanceThresholdFirst = (uint)thresholds[0];
            sensor.IlluminanceThresholdSecond = (uint)thresholds[1];
            sensor.IlluminanceThresholdThird = (uint)thresholds[2];

            // The presence of the key alone turns on the per-sensor override. FromSensor writes
            // the key back only while IsUsedIndividual is true, so a round trip keeps it present
            // or absent.
            if(dict.TryGetValue(sensorDisconnectThreshold, out var disconnectThreshold))
            {
                sensor.IsUsedIndividual = true;
                sensor.DisconnectThreshold = (uint)(dynamic)disconnectThreshold;
            }

            sensor.ModbusPort = (uint)(dynamic)dict[sensorModbusPort];
            return sensor;
        }

        public static SensorGateway FromDictSensorGW(Dictionary<string, object> dict)
        {
            var sensorGw = new SensorGateway();

            sensorGw.GatewayID = (string)(dynamic)dict[gatewayId];
            sensorGw.DisplayName = (string)(dynamic)dict[gatewayDisplayName];
            sensorGw.ModbusPort = (uint)(dynamic)dict[gatewayModbusPort];

            return sensorGw;
        }

        public void WriteConfig(string configDir, List<string> failedWriteConfigs)
        {
            try
            {
                // This mirrors ReadConfig: errors are logged and the file name is recorded in
                // failedWriteConfigs instead of being thrown.
                WritePconvConfig(Path.Combine(configDir, pconvConfigName));
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message, ex);
                failedWriteConfigs.Add(pconvConfigName);
            }
        }
        public void WritePconvConfig(string configPath)
        {
            // FileMode.Create creates the file or replaces any existing content.
            using (var stream = new FileStream(configPath, FileMode.Create, FileAccess.Write))
            {
                WritePconvConfig(stream);
            }
        }
        internal void WritePconvConfig(Stream stream)
        {
            // When the model was not read from a file, the bundled template supplies every key
            // this class does not set.
            if(PconvConfig == null)
            {
                var json = File.ReadAllText(Path.Combine(AppPath.ResourcesDir, pconvConfigName));
                PconvConfig = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            }

            PconvConfig[defaultDisconnectThreshold] = DefaultDisconnectThreshold;
            PconvConfig[pconvModbusPort] = PconvModbusPort;

            // Each sensor is converted in collection order.
            var sensorDicts = new List<Dictionary<string, object>>();
            Sensors.ForEach(sensor => sensorDicts.Add(FromSensor(sensor)));
            // The whole list is replaced, so sensors removed in the UI disappear from the output.
            PconvConfig[sensorList] = JArray.FromObject(sensorDicts);

            var gatewayDicts = new List<Dictionary<string, object>>();
            SensorGateways.ForEach(gateway => gatewayDicts.Add(FromSensorGateway(gateway)));
            // The gateway list is replaced the same way as the sensor list.
            PconvConfig[gatewayList] = JArray.FromObject(gatewayDicts);

            // Indented output uses the platform newline, so CRLF is rewritten to LF to give the
            // written file LF line endings.
            var cfgString = JsonConvert.SerializeObject(PconvConfig, Newtonsoft.Json.Formatting.Indented).Replace("\r\n", "\n");

            // The writer is flushed but not disposed, leaving the stream open; the caller's using
            // block closes it.
            var writer = new StreamWriter(stream);
            writer.Write(cfgString);
            writer.Flush();
        }
        private Dictionary<string, object> FromSensor(Sensor sensor)
        {
            var dict = new Dictionary<string, object>();
            dict.Add(sensorId, sensor.SensorID);
            dict.Add(sensorDisplayName, sensor.DisplayName);
            dict.Add(sensorAccThreshold, sensor.AccThreshold);

            // The three thresholds are written as one array in the same order that FromDictSensor
            // reads them back.
            dict.Add(sensorSignalIlluminanceThresholds, new uint[] {
                sensor.IlluminanceThresholdFirst,
                sensor.IlluminanceThresholdSecond,
                sensor.IlluminanceThresholdThird,
            });

            if (sensor.IsUsedIndividual)
            {
                dict.Add(sensorDisconnectThreshold, sensor.DisconnectThreshold);
            }

            dict.Add(sensorModbusPort, sensor.ModbusPort);
            return dict;
        }

        public Dictionary<string, object> FromSensorGateway(SensorGateway sensorGW)
        {
            return new Dictionary<string, object>()
            {
                { gatewayId, sensorGW.GatewayID },
                { gatewayDisplayName, sensorGW.DisplayName },
                { gatewayModbusPort, sensorGW.ModbusPort },
            };
        }


        /// <summary>
        /// Where is lazy, so Count and First each re-run the IsSelected filter over Sensors.
        /// </summary>
        private Sensor GetSelectedSensor()
        {
            var selectedSensor = Sensors.Where(x => x.IsSelected);
            if (selectedSensor.Count() != 1)
            {
                throw new ApplicationException();
            }
            return selectedSensor.First();
        }
        /// <summary>
        /// The returned sequence is still the lazy query and is evaluated when the caller
        /// enumerates it.
        /// </summary>
        private IEnumerable<Sensor> GetSelectedSensors()
        {
            var selectedSensor = Sensors.Where(x => x.IsSelected);
            if (selectedSensor.Count() == 0)
            {
                throw new ApplicationException();
            }
            return selectedSensor;
        }
        private SensorGateway GetSelectedSensorGW()
        {
            var selectedSensorGW = SensorGateways.Where(x => x.IsSelected);
            if (selectedSensorGW.Count() != 1)
            {
                throw new ApplicationException();
            }
            return selectedSensorGW.First();
        }
        private IEnumerable<SensorGateway> GetSelectedSensorGWs()
        {
            var selectedSensorGW = SensorGateways.Where(x => x.IsSelected);
            if (selectedSensorGW.Count() == 0)
            {
                throw new ApplicationException();
            }
            return selectedSensorGW;
        }


        private bool OnShowSensorDialog(Sensor sensor)
        {
            // The dialog also receives the full Sensors collection. A null callback yields false,
            // which callers treat as a cancel.
            return ShowSensorDialog?.Invoke(sensor, Sensors) ?? false;
        }
        private bool OnShowSensorGatewayDialog(SensorGateway sensorGW)
        {
            return ShowSensorGatewayDialog?.Invoke(sensorGW, SensorGateways) ?? false;
        }
        /// <summary>
        /// Without a callback this returns false, so deletions never proceed unconfirmed.
        /// </summary>
        private bool OnShowConfirmMessageBox(string message)
        {
            return ShowConfirmMessageBox?.Invoke(message) ?? false;
        }
        
    }

  
}
