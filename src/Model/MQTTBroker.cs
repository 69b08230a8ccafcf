/*
 * Bindable settings for one MQTT broker connection, covering its topic, its report topic and
 * interval, and credentials for either password or certificate login. Each setter uses
 * SetProperty, so PropertyChanged fires only on a real change. Name, Endpoint and Topic start
 * null. Every credential string and the report topic start as an empty string, so readers see ""
 * rather than null until a value is set.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace ConfigEditor.Model
{
    public class MQTTBroker : ObservableObject
    {
        private string _name;
        /// <summary>
        /// ブローカー名
        /// </summary>
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private string _endpoint;
        /// <summary>
        /// エンドポイント
        /// </summary>
        public string Endpoint
        {
            get => _endpoint;
            set => SetProperty(ref _endpoint, value);
        }

        /// <summary>
        /// Defaults to 8883, the port registered for MQTT over TLS. Any uint is accepted, including
        /// values above 65535.
        /// </summary>
        private uint _port = 8883;
        /// <summary>
        /// ポート番号
        /// </summary>
        public uint Port
        {
            get => _port;
            set => SetProperty(ref _port, value);
        }

        private string _topic;
        /// <summary>
        /// トピック名
        /// </summary>
        public string Topic
        {
            get => _topic;
            set => SetProperty(ref _topic, value);
        }

        /// <summary>
        /// Same 9600 default as HTTPEndpoint.QueueSize; no bound is enforced.
        /// </summary>
        private uint _queueSize = 9600;
        /// <summary>
        /// 最大キューサイズ
        /// </summary>
        public uint QueueSize
        {
            get => _queueSize;
            set => SetProperty(ref _queueSize, value);
        }

        private string _clientID = "";
        /// <summary>
        /// 認証クライアントID
        /// </summary>
        public string ClientID
        {
            get => _clientID;
            set => SetProperty(ref _clientID, value);
        }

        private string _user = "";
        /// <summary>
        /// 認証ユーザ名
        /// </summary>
        public string User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }

        /// <summary>
        /// Password, certificate, private key and root CA are all held as plain strings, with no
        /// transformation in this class.
        /// </summary>
        private string _password = "";
        /// <summary>
        /// 認証パスワード
        /// </summary>
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        private string _certificate = "";
        /// <summary>
        /// クライアント証明書
        /// </summary>
        public string Certificate
        {
            get => _certificate;
            set => SetProperty(ref _certificate, value);
        }

        private string _privateKey = "";
        /// <summary>
        /// クライアント秘密鍵
        /// </summary>
        public string PrivateKey
        {
            get => _privateKey;
            set => SetProperty(ref _privateKey, value);
        }

        private string _rootCA = "";
        /// <summary>
        /// ルートCA
        /// </summary>
        public string RootCA
        {
            get => _rootCA;
            set => SetProperty(ref _rootCA, value);
        }

        /// <summary>
        /// Starts at 0 because it has no initializer; the setter takes any uint.
        /// </summary>
        private uint _reportInterval;
        /// <summary>
        /// レポート周期
        /// </summary>
        public uint ReportInterval
        {
            get => _reportInterval;
            set => SetProperty(ref _reportInterval, value);
        }

        private string _reportTopic = "";
        /// <summary>
        /// 障害情報レポートトピック名
        /// </summary>
        public string ReportTopic
        {
            get => _reportTopic;
            set => SetProperty(ref _reportTopic, value);
        }

        /// <summary>
        /// Selection flag used by list views, held together with the broker data and raising change
        /// notifications like the other properties.
        /// </summary>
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
