/*
 * Builds the choice lists for the network interface and MQTT authentication selectors, each item
 * wrapping one enum value.
 */
using System.Collections.ObjectModel;

namespace ConfigEditor.Model
{
    /// <summary>画面の選択肢を作る</summary>
    public static class DataFactory
    {
        /// <summary>ネットワークインターフェース種別の一覧</summary>
        public static ObservableCollection<NetworkInterfaceType> BuildInterfaceTypes()
        {
            // A new collection is built on each call, so lists held by different screens are
            // separate; the items come in Eth, Wlan, LTE order.
            return new ObservableCollection<NetworkInterfaceType>
            {
                new NetworkInterfaceType { Value = NetworkInterfaceTypes.Eth },
                new NetworkInterfaceType { Value = NetworkInterfaceTypes.Wlan },
                new NetworkInterfaceType { Value = NetworkInterfaceTypes.LTE },
            };
        }

        /// <summary>MQTT認証種別の一覧</summary>
        public static ObservableCollection<MQTTAuthType> BuildMQTTAuthTypes()
        {
            // Certs comes first, then Passwd.
            return new ObservableCollection<MQTTAuthType>
            {
                new MQTTAuthType { Value = MQTTAuthTypes.Certs },
                new MQTTAuthType { Value = MQTTAuthTypes.Passwd },
            };
        }
    }
}
