/*
 * Keeps an editable model of a gateway's JSON configuration for the editor UI: MQTT, HTTP, radio,
 * watchdog/trace and syslog settings, plus three lists of broker, endpoint and syslog entries.
 * ReadConfig parses the file into the typed properties, and keeps the whole parsed document so
 * that WriteConfig can write back keys this model never edits. On save, broker certificate files
 * are first copied into the config directory under index-based names, then unreferenced
 * certificate files are removed, then the JSON is written with those names. The Add/Edit/Delete
 * methods ask the UI through the assignable dialog delegates. Several values (NTP settings, the
 * certificate flag) live on the shared Context singleton rather than on this model.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ConfigEditor.Model
{
    /// <summary>
    /// Observable view model whose setters raise change notifications through SetProperty, so bound
    /// views refresh. Instances from ReadConfig have all fields overwritten from the file, except
    /// sections skipped for the device type.
    /// </summary>
    public class GatewayModel : ObservableObject
    {
        /// <summary>
        /// UI hooks each receive the item to edit and the current collection and return true when
        /// the user accepts; if a hook is left null the matching operation silently does nothing.
        /// </summary>
        public Func<MQTTBroker, IEnumerable<MQTTBroker>, bool> ShowMQTTBrokerDialog { get; set; }
        public Func<HTTPEndpoint, IEnumerable<HTTPEndpoint>, bool> ShowHTTPEndpointDialog { get; set; }
        public Func<SyslogServer, IEnumerable<SyslogServer>,bool> ShowSyslogServerDialog { get; set; }
        public Func<string, bool> ShowConfirmMessageBox { get; set; }

        //mqtt
        uint _mQTTConnectionTimeout = 300;
        /// <summary>
        /// The field initialisers are only defaults; they survive into a saved file only when the
        /// model was not read from one, or when the device type skips that section.
        /// </summary>
        public uint MQTTConnectionTimeout
        {
            get => _mQTTConnectionTimeout;
            set => SetProperty(ref _mQTTConnectionTimeout, value);
        }

        uint _mQTTSendTimeout = 30;
        public uint MQTTSendTimeout
        {
            get => _mQTTSendTimeout;
            set => SetProperty(ref _mQTTSendTimeout, value);
        }

        /// <summary>
        /// Replacing the whole collection raises a change notification, but Add/Remove on it are
        /// what the Add/Delete methods use.
        /// </summary>
        ObservableCollection<MQTTBroker> _mQTTBrokers = new ObservableCollection<MQTTBroker>();
        public ObservableCollection<MQTTBroker> MQTTBrokers
        {
            get => _mQTTBrokers;
            set => SetProperty(ref _mQTTBrokers, value);
        }

        //http
        uint _hTTPConnectionTimeout = 300;
        public uint HTTPConnectionTimeout 
        {
            get => _hTTPConnectionTimeout;
            set => SetProperty(ref _hTTPConnectionTimeout, value);
        }
        uint _hTTPSendTimeout = 30;
        public uint HTTPSendTimeout 
        {
            get => _hTTPSendTimeout;
            set => SetProperty(ref _hTTPSendTimeout, value);
        }
        ObservableCollection<HTTPEndpoint> _hTTPEndpoints = new ObservableCollection<HTTPEndpoint>();
        public ObservableCollection<HTTPEndpoint> HTTPEndpoints 
        {
            get => _hTTPEndpoints;
            set => SetProperty(ref _hTTPEndpoints, value);
        }

        //step
        byte _wirelessChannel = 11;
        public byte WirelessChannel
        {
            get => _wirelessChannel;
            set => SetProperty(ref _wirelessChannel, value);
        }
        uint _dataReceiveTimeout = 65;
        public uint DataReceiveTimeout
        {
            get => _dataReceiveTimeout;
            set => SetProperty(ref _dataReceiveTimeout, value);
        }
        uint _stateCheckTimeout = 8;
        public uint StateCheckTimeout
        {
            get => _stateCheckTimeout;
            set => SetProperty(ref _stateCheckTimeout, value);
        }

        /// <summary>
        /// Read from and written to the file only for DeviceTypes.Gateway; for other types the
        /// default true is kept in memory and the file value is left as it was.
        /// </summary>
        bool _isEnabledWDT = true;
        public bool IsEnabledWDT 
        {
            get => _isEnabledWDT;
            set => SetProperty(ref _isEnabledWDT, value);
        }

        bool _isTracedPayload = false;
        public bool IsTracedPayload 
        {
            get => _isTracedPayload;
            set => SetProperty(ref _isTracedPayload, value);
        }

        //syslog
        ObservableCollection<SyslogServer> _syslogServers = new ObservableCollection<SyslogServer>();
        public ObservableCollection<SyslogServer> SyslogServers 
        {
            get => _syslogServers;
            set => SetProperty(ref _syslogServers, value);
        }

        /// <summary>
        /// The whole parsed gateway.json, kept so unknown keys round-trip; values are nested JSON
        /// tokens, indexed by section then key. Null when the model was not read from a file, in
        /// which case WriteGatewayConfig loads a template.
        /// </summary>
        public Dictionary<string, dynamic> GatewayConfig { get; set; }

        /// <summary>
        /// The new broker is added only if the dialog is accepted; afterwards the shared
        /// certificate flag is recomputed, since the new broker may name certificate files.
        /// </summary>
        public void AddMQTTBroker()
        {
            var broker = new MQTTBroker();
            if (!OnShowMQTTBrokerDialog(broker)) return;
            MQTTBrokers.Add(broker);
            UpdateGatewayInfo(this);

        }
        /// <summary>
        /// Edits a scratch copy so that cancelling the dialog leaves the stored broker untouched;
        /// only on acceptance are the values copied back. Any selection count other than exactly
        /// one is reported with a user-facing message.
        /// </summary>
        public void EditMQTTBroker()
        {
            MQTTBroker broker;
            try
            {
                broker = GetSelectedBroker();
            }
            catch(Exception)
            {
                throw new ApplicationException("編集するブローカーを1つ選択してください。");
            }
            var copiedBroker = new MQTTBroker();
            AppHelper.CopyProperties(broker, copiedBroker);
            if(!OnShowMQTTBrokerDialog(copiedBroker)) return;
            AppHelper.CopyProperties(copiedBroker, broker);
            UpdateGatewayInfo(this);
        }
        /// <summary>
        /// Requires at least one selected broker and a confirmed prompt; the certificate flag is
        /// recomputed because a removed broker may have been the only one with certificate files.
        /// </summary>
        public void DeleteMQTTBroker()
        {
            IEnumerable<MQTTBroker> brokers;
            try
            {
                brokers = GetSelectedBrokers();
            }
            catch (Exception)
            {
                throw new ApplicationException("削除するブローカーを選択してください。");
            }
            if(!OnShowConfirmMessageBox($"選択されたブローカーを削除します。{Environment.NewLine}よろしいですか？")) return;
            AppHelper.DeleteCollectionElement(MQTTBrokers, brokers);
            UpdateGatewayInfo(this);
        }
        /// <summary>
        /// Same accept-then-add pattern as brokers, but without recomputing the certificate flag,
        /// which depends only on brokers.
        /// </summary>
        public void AddHTTPEndpoint()
        {
            var endpoint = new HTTPEndpoint();
            if (!OnShowHTTPEndpointDialog(endpoint)) return;
            HTTPEndpoints.Add(endpoint);
        }
        /// <summary>
        /// Same copy-edit-copy-back pattern as EditMQTTBroker, so cancel discards changes.
        /// </summary>
        public void EditHTTPEndpoint()
        {
            HTTPEndpoint endpoint;
            try
            {
                endpoint = GetSelectedEndpoint();
            }
            catch (Exception)
            {
                throw new ApplicationException("編集するエンドポイントを1つ選択してください。");
            }
            var copiedEndpoint = new HTTPEndpoint();
            AppHelper.CopyProperties(endpoint, copiedEndpoint);
            if (!OnShowHTTPEndpointDialog(copiedEndpoint)) return;
            AppHelper.CopyProperties(copiedEndpoint, endpoint);
        }
        /// <summary>
        /// Deletes every selected endpoint after confirmation; no selection raises a user-facing
        /// error.
        /// </summary>
        public void DeleteHTTPEndpoint()
        {
            IEnumerable<HTTPEndpoint> endpoints;
            try
            {
                endpoints = GetSelectedEndpoints();
            }
            catch (Exception)
            {
                throw new ApplicationException("削除するエンドポイントを選択してください。");
            }
            if(!OnShowConfirmMessageBox($"選択されたエンドポイントを削除します。{Environment.NewLine}よろしいですか？")) return;
            AppHelper.DeleteCollectionElement(HTTPEndpoints, endpoints);
        }
        /// <summary>
        /// Syslog add/edit/delete follow the same dialog, scratch-copy and confirmation steps as
        /// the endpoint methods.
        /// </summary>
        public void AddSyslogServer()
        {
            var syslogServer = new SyslogServer();
            if (!OnShowSyslogServerDialog(syslogServer)) return;
            SyslogServers.Add(syslogServer);
        }
        public void EditSyslogServer()
        {
            SyslogServer syslogServer;
            try
            {
                syslogServer = GetSelectedSyslog();
            }
            catch (Exception)
            {
                throw new ApplicationException("編集するsyslogサーバを1つ選択してください。");
            }
            var copiedSyslogServer = new SyslogServer();
            AppHelper.CopyProperties(syslogServer, copiedSyslogServer);
            if (!OnShowSyslogServerDialog(copiedSyslogServer)) return;
            AppHelper.CopyProperties(copiedSyslogServer, syslogServer);
        }
        public void DeleteSyslogServer()
        {
            IEnumerable<SyslogServer> syslogServers;
            try
            {
                syslogServers = GetSelectedSyslogs();
            }
            catch (Exception)
            {
                throw new ApplicationException("削除するsyslogサーバを選択してください。");
            }
            if(!OnShowConfirmMessageBox($"選択されたsyslogサーバを削除します。{Environment.NewLine}よろしいですか？")) return;
            AppHelper.DeleteCollectionElement(SyslogServers, syslogServers);
        }

        /// <summary>
        /// JSON key names. Several are the same string in different sections ("timeout" under ntp,
        /// mqtt and http; "topic" at broker and report level), so the section is always indexed
        /// first.
        /// </summary>
        static readonly string gatewayConfigName = "gateway.json";
        static readonly string app = "app";
        static readonly string appWdt = "wdt";
        static readonly string appTracePayload = "tracePayload";
        static readonly string ntp = "ntp";
        static readonly string ntpWaitSync = "waitSync";
        static readonly string ntpTimeout = "timeout";
        static readonly string mqtt = "mqtt";
        static readonly string mqttTimeout = "timeout";
        static readonly string mqttPublishTimeout = "publishTimeout";
        static readonly string brokers = "brokers";
        static readonly string brokerName = "name";
        static readonly string brokerCerts = "certs";
        static readonly string brokerClientID = "client_id";
        static readonly string brokerEndpoint = "endpoint";
        static readonly string brokerPort = "port";
        static readonly string brokerTopic = "topic";
        static readonly string brokerQueueSize = "queueSize";
        static readonly string brokerDrainingInterval = "drainingInterval";
        /// <summary>
        /// Written unchanged into every broker entry; it is not read back and has no editable
        /// property.
        /// </summary>
        static readonly uint brokerDrainingIntervalValue = 10;
        static readonly string brokerCertificate = "certificate";
        static readonly string brokerPrivateKey = "privateKey";
        static readonly string brokerRootCA = "rootCA";
        static readonly string brokerUser = "user";
        static readonly string brokerPasswd = "passwd";
        static readonly string brokerReport = "report";
        static readonly string brokerReportInterval = "interval";
        static readonly string brokerReportTopic = "topic";
        static readonly string http = "http";
        static readonly string httpTimeout = "timeout";
        static readonly string httpRequestTimeout = "requestTimeout";
        static readonly string endpoints = "endpoints";
        static readonly string endpointName = "name";
        static readonly string endpointMessageType = "messageType";
        static readonly string endpointDestination = "endpoint";
        static readonly string endpointPingHost = "pingHost";
        static readonly string endpointQueueSize = "queueSize";
        static readonly string endpointRequestTimeout = "requestTimeout";
        static readonly string step = "step";
        static readonly string ch = "ch";
        static readonly string stepRecvTimeout = "recvTimeout";
        static readonly string stepCheckTimeout = "checkTimeout";
        static readonly string syslog = "syslog";
        static readonly string servers = "servers";
        static readonly string serverHost = "host";
        static readonly string serverPort = "port";

        /// <summary>
        /// Patterns for the certificate extensions produced by CopyCertFilesToTargetDir; any
        /// matching file in the config directory that is not referenced is deleted on save.
        /// </summary>
        static readonly string certFilesPattern = "*.crt";
        static readonly string keyFilesPattern = "*.key";
        static readonly string pemFilesPattern = "*.pem";

        /// <summary>
        /// Never throws: on any read or parse error it logs, records the file name in
        /// failedReadConfigs, and returns a default model whose GatewayConfig is null, discarding
        /// anything partially read.
        /// </summary>
        public static GatewayModel ReadConfig(string configDir, List<string> failedReadConfigs, DeviceTypes deviceTypes)
        {
            var gateway = new GatewayModel();
            try
            {
                gateway = GatewayModel.ReadGatewayConfig(Path.Combine(configDir, gatewayConfigName), configDir, deviceTypes);
            }
            catch (Exception e)
            {
                AppLog.Error(e.Message, e);
                failedReadConfigs.Add(gatewayConfigName);
            }
            return gateway;
        }

        /// <summary>
        /// Opens the file read-only; a missing file throws, which ReadConfig turns into a failure
        /// entry.
        /// </summary>
        public static GatewayModel ReadGatewayConfig(string configPath, string configDir, DeviceTypes deviceTypes)
        {            
            using (var stream = new FileStream(configPath, FileMode.Open, FileAccess.Read))
            {
                return ReadGatewayConfig(stream, configDir, deviceTypes);
            }
        }

        /// <summary>
        /// Nested objects come back as JSON tokens, so each indexed value is cast to its typed
        /// property; a missing required key throws KeyNotFoundException and aborts the whole read.
        /// </summary>
        internal static GatewayModel ReadGatewayConfig(Stream stream, string configDir, DeviceTypes deviceTypes)
        {
            var gateway = new GatewayModel();
            var text = new StreamReader(stream).ReadToEnd();
            var gatewayJson = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(text);
            gateway.GatewayConfig = gatewayJson;
            // Only the Gateway type carries a watchdog setting; tracePayload is read for every
            // type.
            if(deviceTypes == DeviceTypes.Gateway)
                gateway.IsEnabledWDT = (bool)gatewayJson[app][appWdt];
            gateway.IsTracedPayload = (bool)gatewayJson[app][appTracePayload];
            // The NTP settings go into the shared Context, not this model.
            Context.Instance.TimeSync = (bool)gatewayJson[ntp][ntpWaitSync];
            Context.Instance.TimeSyncTimeout = (uint)gatewayJson[ntp][ntpTimeout];
            gateway.MQTTConnectionTimeout = (uint)gatewayJson[mqtt][mqttTimeout];
            // After the MQTT timeouts, each element of mqtt.brokers is turned into a plain
            // dictionary and converted by FromDictBroker, which needs configDir to make
            // certificate paths absolute.
            gateway.MQTTSendTimeout = (uint)gatewayJson[mqtt][mqttPublishTimeout];
            
            ((gatewayJson[mqtt][brokers]) as JArray)
                .Select(x => x.ToObject<Dictionary<string, Object>>())
                .ForEach(x => gateway.MQTTBrokers.Add(FromDictBroker(x, configDir)));

            // The http section is read only for GatewayV2; for other types the HTTP properties
            // keep their defaults and the endpoint list stays empty.
            if (deviceTypes == DeviceTypes.GatewayV2)
            {
                gateway.HTTPConnectionTimeout = (uint)gatewayJson[http][httpTimeout];
                gateway.HTTPSendTimeout = (uint)gatewayJson[http][httpRequestTimeout];
                ((gatewayJson[http][endpoints]) as JArray)
                    .Select(x => x.ToObject<Dictionary<string, Object>>())
                    .ForEach(x => gateway.HTTPEndpoints.Add(FromDictEndpoint(x)));
            }

            gateway.WirelessChannel = (byte)gatewayJson[step][ch];
            gateway.DataReceiveTimeout = (uint)gatewayJson[step][stepRecvTimeout];
            gateway.StateCheckTimeout = (uint)gatewayJson[step][stepCheckTimeout];

            ((gatewayJson[syslog][servers]) as JArray)
                .Select(x => x.ToObject<Dictionary<string, Object>>())
                .ForEach(x => gateway.SyslogServers.Add(FromDictSyslog(x)));

            // Sets the shared certificate flag from the freshly loaded brokers.
            UpdateGatewayInfo(gateway);

            return gateway;
        }

        /// <summary>
        /// True when any broker names at least one certificate, private key or root CA file; e.g.
        /// one broker with only a root CA is enough.
        /// </summary>
        static void UpdateGatewayInfo(GatewayModel gateway)
        {
            Context.Instance.IsExistCertificateBroker = 
                gateway.MQTTBrokers.Any(broker => !string.IsNullOrEmpty(broker.Certificate) || !string.IsNullOrEmpty(broker.PrivateKey) || !string.IsNullOrEmpty(broker.RootCA));
        }

        /// <summary>
        /// name, endpoint, port, topic, queueSize and report.interval/topic are required and throw
        /// if missing; client_id, user and passwd are optional.
        /// </summary>
        static MQTTBroker FromDictBroker(Dictionary<string, dynamic> dict, string configDir)
        {
            var broker = new MQTTBroker();
            broker.Name = (string)dict[brokerName];
            if (dict.TryGetValue(brokerClientID, out var clientId))
                broker.ClientID = (string)clientId;
            broker.Endpoint = (string)dict[brokerEndpoint];
            broker.Port = (uint)dict[brokerPort];
            broker.Topic = (string)dict[brokerTopic];
            broker.QueueSize = (uint)dict[brokerQueueSize];
            if (dict.TryGetValue(brokerUser, out var user))
                broker.User = (string)user;
            if (dict.TryGetValue(brokerPasswd, out var passwd))
                broker.Password = (string)passwd;

            // Certificate entries are stored in the file as names relative to the config
            // directory; e.g. "cert1.crt" with configDir "C:\cfg" becomes "C:\cfg\cert1.crt".
            // Empty or missing entries leave the property unset.
            if (dict.TryGetValue(brokerCertificate, out var certificate) && !string.IsNullOrEmpty(certificate))
                broker.Certificate = Path.Combine(configDir, (string)certificate);
            if (dict.TryGetValue(brokerPrivateKey, out var privateKey) && !string.IsNullOrEmpty(privateKey))
                broker.PrivateKey = Path.Combine(configDir, (string)privateKey);
            if (dict.TryGetValue(brokerRootCA, out var rootCA) && !string.IsNullOrEmpty(rootCA))
                broker.RootCA = Path.Combine(configDir, (string)rootCA);

            // The report sub-object is indexed directly, so a broker without it fails the whole
            // read.
            broker.ReportInterval = (uint)dict[brokerReport][brokerReportInterval];
            broker.ReportTopic = (string)dict[brokerReport][brokerReportTopic];

            return broker;
        }

        /// <summary>
        /// messageType is stored as a string: exactly "1" sets the flag, any other value clears it;
        /// FromHTTPEndpoint writes it back as "1" or "0".
        /// </summary>
        static HTTPEndpoint FromDictEndpoint(Dictionary<string, dynamic> dict)
        {
            var endpoint = new HTTPEndpoint()
            {
                Name = (string)dict[endpointName],
                IsForSoracom = (string)dict[endpointMessageType] == "1",
                Endpoint = (string)dict[endpointDestination],

                PingHost = (string)dict[endpointPingHost],
                QueueSize = (uint)dict[endpointQueueSize],
                RequestTimeout = (float)dict[endpointRequestTimeout],
            };

            return endpoint;
        }

        static SyslogServer FromDictSyslog(Dictionary<string, dynamic> dict) =>
            new SyslogServer()
            {
                Host = (string)dict[serverHost],
                Port = (uint)dict[serverPort],
            };

        /// <summary>
        /// Order matters: certificates are copied and renamed first, so the unused-file sweep and
        /// the JSON both see the new names. Any failure is logged and recorded in
        /// failedWriteConfigs rather than thrown; files already copied or deleted stay that way.
        /// </summary>
        public void WriteConfig(string configDir, List<string> failedWriteConfigs, DeviceTypes deviceTypes)
        {
            try
            {
                var certDict = CopyCertFilesToTargetDir(MQTTBrokers, configDir);
                DeleteUnusedCertsFiles(configDir, certDict);
                WriteGatewayConfig(Path.Combine(configDir, gatewayConfigName), certDict, deviceTypes);
            }
            catch (Exception e)
            {
                AppLog.Error(e.Message, e);
                failedWriteConfigs.Add(gatewayConfigName);
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, so the JSON is fully replaced.
        /// </summary>
        public void WriteGatewayConfig(string configPath, IEnumerable<CertFiles> certFiles, DeviceTypes deviceTypes)
        {
            using (var stream = new FileStream(configPath, FileMode.Create, FileAccess.Write))
            {
                WriteGatewayConfig(stream, certFiles, deviceTypes);
            }
        }

        /// <summary>
        /// certFiles must be in the same order as MQTTBrokers, as the two are paired by position.
        /// </summary>
        internal void WriteGatewayConfig(Stream stream, IEnumerable<CertFiles> certFiles, DeviceTypes deviceTypes)
        {
            // With no previously read document, the bundled template gateway.json provides every
            // section and key that the assignments below index into.
            if (GatewayConfig == null)
            {
                var txt = File.ReadAllText(Path.Combine(AppPath.ResourcesDir, gatewayConfigName));
                GatewayConfig = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(txt);
            }

            // Mirrors the read side: the watchdog is written only for Gateway, the http section
            // only for GatewayV2; other sections keep their template or previously read values.
            if (deviceTypes == DeviceTypes.Gateway)
                GatewayConfig[app][appWdt] = this.IsEnabledWDT;

            GatewayConfig[app][appTracePayload] = this.IsTracedPayload;
            // NTP values live on Context.Instance rather than this model.
            GatewayConfig[ntp][ntpWaitSync] = Context.Instance.TimeSync;
            GatewayConfig[ntp][ntpTimeout] = Context.Instance.TimeSyncTimeout;
            GatewayConfig[mqtt][mqttTimeout] = this.MQTTConnectionTimeout;
            GatewayConfig[mqtt][mqttPublishTimeout] = this.MQTTSendTimeout;

            var brokerDicts = new List<Dictionary<string, Object>>();
            // Zip stops at the shorter sequence, so a broker without a matching CertFiles entry
            // would be left out of the file.
            MQTTBrokers.Zip(certFiles, (broker, certFile) => (broker, certFile)).ForEach(item =>
            {
                var (broker, certsFile) = item;
                brokerDicts.Add(FromMQTTBroker(broker, certsFile));
            });
            // The brokers array is replaced as a whole, so any per-broker keys not produced by
            // FromMQTTBroker are dropped.
            GatewayConfig[mqtt][brokers] = JArray.FromObject(brokerDicts);

            if (deviceTypes == DeviceTypes.GatewayV2)
            {
                GatewayConfig[http][httpTimeout] = HTTPConnectionTimeout;
                GatewayConfig[http][httpRequestTimeout] = HTTPSendTimeout;
                var endpointDicts = new List<Dictionary<string, object>>();
                HTTPEndpoints.ForEach(endpoint => endpointDicts.Add(FromHTTPEndpoint(endpoint)));
                GatewayConfig[http][endpoints] = JArray.FromObject(endpointDicts);
            }

            GatewayConfig[step][ch] = WirelessChannel;
            GatewayConfig[step][stepRecvTimeout] = DataReceiveTimeout;
            GatewayConfig[step][stepCheckTimeout] = StateCheckTimeout;

            var serverDicts = new List<Dictionary<string, object>>();
            SyslogServers.ForEach(server => serverDicts.Add(FromSyslogServer(server)));
            GatewayConfig[syslog][servers] = JArray.FromObject(serverDicts);


            // Line endings are normalised to LF, so a file written on Windows keeps "\n" only.
            var jsonStr = JsonConvert.SerializeObject(GatewayConfig, Formatting.Indented).Replace("\r\n", "\n");
            // The writer is flushed but not disposed, so the caller's stream stays open and is
            // closed by the caller; without the flush the buffered text would never reach the
            // stream.
            StreamWriter sw = new StreamWriter(stream);
            sw.Write(jsonStr);
            sw.Flush();
        }

        /// <summary>
        /// Returns one CertFiles per broker, in broker order, naming each file by its one-based
        /// position: e.g. the second broker's key becomes "priv2.key". Also repoints each broker's
        /// paths to the new copies in targetDir.
        /// </summary>
        internal IEnumerable<CertFiles> CopyCertFilesToTargetDir(IEnumerable<MQTTBroker> brokers, string targetDir)
        {
            var result = new List<CertFiles>();
            // Files are staged in a temporary directory first because a source may already sit in
            // targetDir under a name another broker is about to take (e.g. broker 1 using
            // cert2.crt); copying straight across could overwrite it before it is read.
            var tempDir = FileOperator.CreateUniqueTempDirectory();
            try
            {
                brokers.Select((broker, index) => (broker, index)).ForEach(item =>
                {
                    var (broker, index) = item;
                    var files = new CertFiles();

                    if (!string.IsNullOrEmpty(broker.Certificate))
                    {
                        files.Certificate = $"cert{index + 1}.crt";
                        File.Copy(broker.Certificate, Path.Combine(tempDir, files.Certificate));
                    }

                    if (!string.IsNullOrEmpty(broker.PrivateKey))
                    {
                        files.PrivateKey = $"priv{index + 1}.key";
                        File.Copy(broker.PrivateKey, Path.Combine(tempDir, files.PrivateKey));
                    }

                    if (!string.IsNullOrEmpty(broker.RootCA))
                    {
                        files.RootCA = $"root{index + 1}.pem";
                        File.Copy(broker.RootCA, Path.Combine(tempDir, files.RootCA));
                    }

                    result.Add(files);
                });

                // Only after every source has been read are the staged files copied over any
                // same-named files in targetDir.
                Directory.GetFiles(tempDir).ForEach(certFile =>
                    File.Copy(certFile, Path.Combine(targetDir, Path.GetFileName(certFile)), overwrite: true));
                // The brokers then point at the renamed copies, as their old files may be deleted
                // as unused before the next save.
                brokers.Zip(result, (broker, files) => (broker, files)).ForEach(item =>
                {
                    var (broker, files) = item;
                    if (!string.IsNullOrEmpty(files.Certificate)) broker.Certificate = Path.Combine(targetDir, files.Certificate);
                    if (!string.IsNullOrEmpty(files.PrivateKey)) broker.PrivateKey = Path.Combine(targetDir, files.PrivateKey);
                    if (!string.IsNullOrEmpty(files.RootCA)) broker.RootCA = Path.Combine(targetDir, files.RootCA);
                });

            }
            finally
            {
                // The staging directory is removed whether or not copying succeeded.
                Directory.Delete(tempDir, recursive: true);
            }
            return result;
        }

        /// <summary>
        /// Builds the set of full paths for referenced certificate files, then deletes every
        /// top-level .crt, .key and .pem file in targetDir not in that set.
        /// </summary>
        void DeleteUnusedCertsFiles(string targetDir, IEnumerable<CertFiles> certsFiles)
        {
            var useCertsFiles = certsFiles.Where(certsFile => !(certsFile.Certificate is null));
            var useCertsFilesPath = new List<string>();
            useCertsFiles.ForEach(files =>
            {
                useCertsFilesPath.Add(Path.Combine(targetDir, files.Certificate));
                useCertsFilesPath.Add(Path.Combine(targetDir, files.PrivateKey));
                useCertsFilesPath.Add(Path.Combine(targetDir, files.RootCA));
            });

            var certsFilesInTargetDir = new List<string>();
            // Only the three extensions used by CopyCertFilesToTargetDir are considered, and
            // subdirectories are not searched.
            certsFilesInTargetDir.AddRange(Directory.GetFiles(targetDir, certFilesPattern, SearchOption.TopDirectoryOnly));
            certsFilesInTargetDir.AddRange(Directory.GetFiles(targetDir, keyFilesPattern, SearchOption.TopDirectoryOnly));
            certsFilesInTargetDir.AddRange(Directory.GetFiles(targetDir, pemFilesPattern, SearchOption.TopDirectoryOnly));

            // Comparison is by exact path string, so the paths built above must combine targetDir
            // the same way Directory.GetFiles reports them.
            FileOperator.RemoveFiles(certsFilesInTargetDir.Where(certFile => !useCertsFilesPath.Contains(certFile)));
        }

        /// <summary>
        /// Builds one brokers-array entry; the certificate fields come from certs (names relative
        /// to the config directory), not from the broker's absolute paths.
        /// </summary>
        Dictionary<string, Object> FromMQTTBroker(MQTTBroker mqttBroker, CertFiles certs)
        {
            var dict = new Dictionary<string, Object>();
            dict.Add(brokerName, mqttBroker.Name);
            // certs is true only when all three files are present; a broker with just a root CA
            // writes false.
            dict.Add(brokerCerts, new[] { mqttBroker.Certificate, mqttBroker.PrivateKey, mqttBroker.RootCA }.All(cert => !string.IsNullOrEmpty(cert)));
            dict.Add(brokerClientID, mqttBroker.ClientID);
            dict.Add(brokerEndpoint, mqttBroker.Endpoint);
            dict.Add(brokerPort, mqttBroker.Port);
            dict.Add(brokerTopic, mqttBroker.Topic);
            dict.Add(brokerQueueSize, mqttBroker.QueueSize);
            dict.Add(brokerDrainingInterval, brokerDrainingIntervalValue);
            dict.Add(brokerUser, mqttBroker.User);
            dict.Add(brokerPasswd, mqttBroker.Password);
            // An absent file is written as an empty string, which FromDictBroker treats as no file
            // on the next read.
            dict.Add(brokerCertificate, certs.Certificate);
            dict.Add(brokerPrivateKey, certs.PrivateKey);
            dict.Add(brokerRootCA, certs.RootCA);
            var report = new Dictionary<string, Object>();
            report.Add(brokerReportInterval, mqttBroker.ReportInterval);
            report.Add(brokerReportTopic, mqttBroker.ReportTopic);
            dict.Add(brokerReport, report);
            return dict;
        }

        /// <summary>
        /// Keys mirror those read by FromDictEndpoint so a save/read round trip preserves each
        /// endpoint.
        /// </summary>
        Dictionary<string, Object> FromHTTPEndpoint(HTTPEndpoint httpEndpoint) =>
            new Dictionary<string, Object>()
            {
                { endpointName, httpEndpoint.Name },
                { endpointMessageType, httpEndpoint.IsForSoracom ? "1" : "0" },
                { endpointDestination, httpEndpoint.Endpoint },
                { endpointPingHost, httpEndpoint.PingHost },
                { endpointQueueSize, httpEndpoint.QueueSize },
                { endpointRequestTimeout, httpEndpoint.RequestTimeout },
            };

        /// <summary>
        /// Syslog entries carry only host and port; nothing else round-trips for them.
        /// </summary>
        Dictionary<string, Object> FromSyslogServer(SyslogServer syslogServer) =>
            new Dictionary<string, object>()
            {
                { serverHost, syslogServer.Host },
                { serverPort, syslogServer.Port },
            };

        /// <summary>
        /// Exactly one selected broker is required; zero or several throws, and the caller replaces
        /// the exception with a user message.
        /// </summary>
        MQTTBroker GetSelectedBroker()
        {
            var brokers = MQTTBrokers.Where(x => x.IsSelected);
            if (brokers.Count() != 1) throw new ApplicationException();
            return brokers.First();
        }

        /// <summary>
        /// The returned query is lazy over MQTTBrokers, so it reflects the selection at the time it
        /// is enumerated.
        /// </summary>
        IEnumerable<MQTTBroker> GetSelectedBrokers()
        {
            var brokers = MQTTBrokers.Where(x => x.IsSelected);
            if (brokers.Count() == 0) throw new ApplicationException();
            return brokers;
        }

        /// <summary>
        /// Endpoint and syslog selection helpers apply the same rules: exactly one for editing, at
        /// least one for deleting.
        /// </summary>
        HTTPEndpoint GetSelectedEndpoint()
        {
            var endpoints = HTTPEndpoints.Where(x => x.IsSelected);
            if (endpoints.Count() != 1) throw new ApplicationException();
            return endpoints.First();
        }

        IEnumerable<HTTPEndpoint> GetSelectedEndpoints()
        {
            var endpoints = HTTPEndpoints.Where(x => x.IsSelected);
            if (endpoints.Count() == 0) throw new ApplicationException();
            return endpoints;
        }

        SyslogServer GetSelectedSyslog()
        {
            var syslogServers = SyslogServers.Where(x => x.IsSelected);
            if (syslogServers.Count() != 1) throw new ApplicationException();
            return syslogServers.First();
        }

        IEnumerable<SyslogServer> GetSelectedSyslogs()
        {
            var syslogServers = SyslogServers.Where(x => x.IsSelected);
            if (syslogServers.Count() == 0) throw new ApplicationException();
            return syslogServers;
        }

        /// <summary>
        /// Returns false when no dialog delegate is assigned, which the callers treat as a cancel.
        /// </summary>
        bool OnShowMQTTBrokerDialog(MQTTBroker broker)
            => ShowMQTTBrokerDialog?.Invoke(broker, MQTTBrokers) ?? false;
        bool OnShowHTTPEndpointDialog(HTTPEndpoint endpoint) 
            => ShowHTTPEndpointDialog?.Invoke(endpoint, HTTPEndpoints) ?? false;
        bool OnShowSyslogServerDialog(SyslogServer syslog)
            => ShowSyslogServerDialog?.Invoke(syslog, SyslogServers) ?? false;
        /// <summary>
        /// Without an assigned handler confirmation is treated as declined, so no delete happens.
        /// </summary>
        bool OnShowConfirmMessageBox(string message) => ShowConfirmMessageBox?.Invoke(message) ?? false;

        /// <summary>
        /// File names, relative to the config directory, assigned to one broker's certificates on
        /// save; the empty-string default means that file is absent.
        /// </summary>
        public class CertFiles
        {
            public string Certificate { get; set; } = "";
            public string PrivateKey { get; set; } = "";
            public string RootCA { get; set; } = "";
        }
    }
}
