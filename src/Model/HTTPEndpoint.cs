/*
 * Bindable settings for one HTTP endpoint. Every setter goes through SetProperty, which stores the
 * value and raises PropertyChanged only when it differs from the current one. Name and Endpoint
 * start null, while the ping host, queue size and request timeout start with preset defaults.
 * IsSelected holds list selection state alongside the data.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace ConfigEditor.Model
{
    public class HTTPEndpoint : ObservableObject
    {
        private string _name;
        /// <summary>
        /// エンドポイント名
        /// </summary>
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private bool _isForSoracom;
        /// <summary>
        /// 設定メッセージ種別
        /// </summary>
        public bool IsForSoracom
        {
            get => _isForSoracom;
            set => SetProperty(ref _isForSoracom, value);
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

        private string _pingHost = "pong.soracom.io";
        /// <summary>
        /// Ping先ホスト
        /// </summary>
        public string PingHost
        {
            get => _pingHost;
            set => SetProperty(ref _pingHost, value);
        }

        /// <summary>
        /// Default of 9600; the setter accepts any uint, zero included, with no range check.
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

        /// <summary>
        /// Default 0.5, stored as a float with no conversion or bound applied here.
        /// </summary>
        private float _requestTimeout = 0.5f;
        /// <summary>
        /// Webアクセス、Send失敗時の待機時間
        /// </summary>
        public float RequestTimeout
        {
            get => _requestTimeout;
            set => SetProperty(ref _requestTimeout, value);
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
