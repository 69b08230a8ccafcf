/*
 * Maps a NetworkManager connection keyfile onto bindable properties. When the file is read, each
 * property marked with IniDataAttribute is copied from its section and key. The parsed IniData is
 * kept, so keys and sections the model doesn't touch survive a write. After reading, AfterReadFile
 * splits ipv4 address1 into address, prefix and gateway, and derives IsManualMethod and Metric.
 * Before writing, BeforeWriteFile rebuilds Method, Address1 and RouteMetric from them, and only
 * CanEdit properties are copied back into IniData. Subclasses supply T, may add marked properties
 * and may override both hooks.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ConfigEditor.ViewModel;
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace ConfigEditor.Model
{
    public class NMBase : ObservableObject
    {
        /// <summary>
        /// The Display names are the literal ipv4 method values used in the file.
        /// Extensions.GetDisplayName looks them up for comparing and writing.
        /// </summary>
        private enum MethodTypes {
            [System.ComponentModel.DataAnnotations.Display(Name = "manual")]
            Manual,
            [System.ComponentModel.DataAnnotations.Display(Name = "auto")]
            Auto
        }
        /// <summary>
        /// Set to true by a stream read. A missing file yields a new object where this stays false,
        /// so it shows whether a keyfile was found.
        /// </summary>
        private bool _isEnabled;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        private const string CONNECTION_SECTION = "connection";
        private const string IPV4 = "ipv4";
        private const string PROXY = "proxy";


        private string _iD = "";


        [IniData(CONNECTION_SECTION, Key = "id")]
        public string ID {
            get {
                return this._iD;
            }
            set {
                SetProperty(ref _iD, value);
            }
        }

        private string _uUID = "";

        [IniData(CONNECTION_SECTION, Key = "uuid")]
        public string UUID {
            get {
                return this._uUID;
            }
            set {
                SetProperty(ref _uUID, value);
            }
        }

        private string _type = "";

        [IniData(CONNECTION_SECTION, Key = "type")]
        public string Type {
            get {
                return this._type;
            }
            set {
                SetProperty(ref _type, value);
            }
        }

        private string _interfaceName = "";

        [IniData(CONNECTION_SECTION, Key = "interface-name")]
        public string InterfaceName {
            get {
                return this._interfaceName;
            }
            set {
                SetProperty(ref _interfaceName, value);
            }
        }

        private string _permissions = "";

        [IniData(CONNECTION_SECTION, Key = "permissions")]
        public string Permissions {
            get {
                return this._permissions;
            }
            set {
                SetProperty(ref _permissions, value);
            }
        }

        /// <summary>
        /// This plain auto-property raises no change notification. It is edited through IPAddress,
        /// Netmask and DefaultGateway, which BeforeWriteFile joins back into it.
        /// </summary>
        [IniData(IPV4, Key = "address1", CanEdit = true)]
        public string Address1 {
            get; set; } = "";

        private string _iPAddress = "";

        public string IPAddress {
            get {
                return this._iPAddress;
            }
            set {
                SetProperty(ref _iPAddress, value);
            }
        }

        private uint _netmask;

        /// <summary>
        /// Holds the prefix length taken from after the '/' in address1, such as 24, not a dotted
        /// mask.
        /// </summary>
        public uint Netmask {
            get {
                return this._netmask;
            }
            set {
                SetProperty(ref _netmask, value);
            }
        }

        private string _defaultGateway = "";

        public string DefaultGateway {
            get {
                return this._defaultGateway;
            }
            set {
                SetProperty(ref _defaultGateway, value);
            }
        }

        private string _iPV4DnsSearch = "";

        [IniData(IPV4, Key = "dns-search")]
        public string IPV4DnsSearch {
            get {
                return this._iPV4DnsSearch;
            }
            set {
                SetProperty(ref _iPV4DnsSearch, value);
            }
        }

        private string _dhcpHostname = "";

        [IniData(IPV4, Key = "dhcp-hostname", CanEdit = true)]
        public string DhcpHostname {
            get {
                return this._dhcpHostname;
            }
            set {
                SetProperty(ref _dhcpHostname, value);
            }
        }

        /// <summary>
        /// This is the raw method text from the file. IsManualMethod is derived from it, and
        /// BeforeWriteFile rewrites it.
        /// </summary>
        [IniData(IPV4, Key = "method", CanEdit = true)]
        public string Method {
            get; set; } = "";

        private bool _isManualMethod;

        public bool IsManualMethod {
            get {
                return this._isManualMethod;
            }
            set {
                SetProperty(ref _isManualMethod, value);
            }
        }

        /// <summary>
        /// The text form of Metric. Only this string is read from and written to the file.
        /// </summary>
        [IniData(IPV4, Key = "route-metric", CanEdit = true)]
        public string RouteMetric { get; set; }

        private int _metric;

        public int Metric {
            get {
                return this._metric;
            }
            set {
                SetProperty(ref _metric, value);
            }
        }

        private string _addrGenMode = "";


        [IniData(IPV6, Key = "addr-gen-mode")]
        public string AddrGenMode {
            get {
                return this._addrGenMode;
            }
            set {
                SetProperty(ref _addrGenMode, value);
            }
        }

        private const string IPV6 = "ipv6";
        private string _iPV6DnsSearch = "";

        [IniData(IPV6, Key = "dns-search")]
        public string IPV6DnsSearch {
            get {
                return this._iPV6DnsSearch;
            }
            set {
                SetProperty(ref _iPV6DnsSearch, value);
            }
        }

        private string _iPV6Method = "";

        [IniData(IPV6, Key = "method")]
        public string IPV6Method {
            get {
                return this._iPV6Method;
            }
            set
            {
                SetProperty(ref _iPV6Method, value);
            }
        }

        /// <summary>
        /// NetworkManager Configファイルイメージ
        /// </summary>
        public IniParser.Model.IniData IniData { get; set; }

        /// <summary>
        /// NetworkManager Configファイルを読み込む
        /// </summary>
        /// <param name="filename">読み取りファイルパス</param>
        /// <typeparam name="T">望むタイプ</typeparam>
        /// <returns>NetworkManager Configを読み込んだもの</returns>
        public static T ReadConfig<T>(string filename) where T: NMBase, new() {
            // If the file is missing, a new T is returned with no IniData, unset properties and no
            // hook run.
            if (!File.Exists(filename)) { return new T(); }
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read)) {
                return ReadConfig<T>(stream);
            }

        }

        /// <summary>
        /// NetworkManager Configストリーム
        /// </summary>
        /// <param name="stream">読み取るFileStream</param>
        /// <typeparam name="T">望むタイプ</typeparam>
        /// <returns>NetworkManager Configを読み込んだもの</returns>
        public static T ReadConfig<T>(Stream stream) where T : NMBase, new()
        {
            T nmBase = new T();
            nmBase.IsEnabled = true;
            // The reader is not disposed, so closing the stream is left to the caller.
            nmBase.IniData = new IniParser.StreamIniDataParser().ReadData(new StreamReader(stream));

            // Reflection runs over T, so properties marked in a subclass are included along with
            // the inherited ones.
            foreach (PropertyInfo minfo in typeof(T).GetProperties().Where(prop => prop.IsDefined(typeof(IniDataAttribute))))
            {
                IniDataAttribute attr = GetIniDataAttribute(minfo);
                // Every attributed property, editable or not, is filled from the file, and a
                // missing key or section yields null.
                minfo.SetValue(nmBase, nmBase.IniData[attr.Section]?[attr.Key]);
            }
            // This runs only after every marked property is set, because the hook relies on
            // Method, Address1 and RouteMetric.
            nmBase.AfterReadFile();

            return nmBase;
        }

        /// <summary>
        /// ConfigファイルをWriteする
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <typeparam name="T">望むタイプ</typeparam>
        public void WriteConfig<T>(string filename) {
            using (FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.Write)) {
                WriteConfig<T>(stream);
            }
        }

        /// <summary>
        /// ConfigファイルをWriteする
        /// </summary>
        /// <param name="stream">出力ストリーム</param>
        /// <typeparam name="T">望むタイプ</typeparam>
        public void WriteConfig<T>(Stream stream) {

            // Must run first, so the derived values are folded into Method, Address1 and
            // RouteMetric before they are copied into IniData.
            BeforeWriteFile();
            // The properties come from the runtime type of this object. Connection keys are read
            // but never written, so they keep the values from the file.
            foreach (PropertyInfo minfo in this.GetType().GetProperties().Where(prop => prop.IsDefined(typeof(IniDataAttribute)) && GetIniDataAttribute(prop).CanEdit)) {
                IniDataAttribute attr = GetIniDataAttribute(minfo);
                // IniData must already exist, which means this object must have come from a
                // successful ReadConfig. A key still null, as one the file lacks, stays absent; a
                // section the file lacks is added.
                object value = minfo.GetValue(this);
                if (value == null) { continue; }
                if (this.IniData[attr.Section] == null) { this.IniData.Sections.AddSection(attr.Section); }
                // ToString turns any non-string property into the text stored in the file.
                this.IniData[attr.Section][attr.Key] = value.ToString();

            }

            StreamWriter sw = new StreamWriter(stream);
            // IniParser's text output has its CRLF endings turned into LF. Flush is needed because
            // the writer is not disposed.
            sw.Write(this.IniData.ToString().Replace("\r\n", "\n"));
            sw.Flush();
        }

        /// <summary>
        /// プロパティからIniDataAttributeを返す
        /// </summary>
        /// <returns>IniDataAttribute</returns>
        public static IniDataAttribute GetIniDataAttribute(PropertyInfo prop) {
            // With AllowMultiple set, only the first attribute counts. Callers pass only
            // properties already checked with IsDefined, so index 0 exists.
            return prop.GetCustomAttributes(typeof(IniDataAttribute), true)[0] as IniDataAttribute;
        }

        /// <summary>
        ///  設定ファイル読み込み後の処理
        /// </summary>
        public virtual void AfterReadFile()
        {
            // This is an exact, case-sensitive match against "manual". Any other value leaves the
            // address fields untouched.
            if (this.Method == Extensions.GetDisplayName(MethodTypes.Manual)) {
                this.IsManualMethod = true;

                string[] addressParts = this.Address1.Split('/', ',');
                this.IPAddress = addressParts[0];
                // uint.Parse throws if the prefix is missing or not a number, and the exception
                // leaves ReadConfig.
                this.Netmask = uint.Parse(addressParts[1]);
                // An address without a gateway part leaves the gateway empty.
                this.DefaultGateway = addressParts.Length > 2 ? addressParts[2] : "";
            }
            else {
                this.IsManualMethod = false;
            }
            // Parsed in both modes; a missing route-metric reads as -1, which the interfaces
            // treat as unset.
            this.Metric = int.Parse(RouteMetric ?? "-1");
        }

        /// <summary>
        /// 設定ファイル出力前の処理
        /// </summary>
        public virtual void BeforeWriteFile() {
            if (this.IsManualMethod) {
                this.Method = Extensions.GetDisplayName(MethodTypes.Manual);

                this.Address1 = $"{this.IPAddress}/{this.Netmask},{this.DefaultGateway}";
            }
            else {
                // Only a manual or missing method becomes auto; others, such as disabled or
                // link-local, are kept as read.
                if (string.IsNullOrEmpty(this.Method) || this.Method == Extensions.GetDisplayName(MethodTypes.Manual)) {
                    this.Method = Extensions.GetDisplayName(MethodTypes.Auto);
                }
                // Outside manual mode Address1 is written as an empty value.
                this.Address1 = "";
            }
            // An unset Metric of -1 is written as "route-metric=-1", because the non-null string
            // is always copied.
            this.RouteMetric = this.Metric.ToString();
        }
    }
}
