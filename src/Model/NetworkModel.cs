using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace ConfigEditor.Model
{
    /// <summary>
    /// The wired, wireless and LTE connections and the order in which the enabled ones are used,
    /// which is written as their route metric.
    /// </summary>
    public class NetworkModel : ObservableObject
    {
        private EthInterface _ethInterface = new EthInterface();
        public EthInterface EthInterface
        {
            get => _ethInterface;
            set => SetProperty(ref _ethInterface, value);
        }

        private WlanInterface _wlanInterface = new WlanInterface();
        public WlanInterface WlanInterface
        {
            get => _wlanInterface;
            set => SetProperty(ref _wlanInterface, value);
        }

        private LTEInterface _lTEInterface = new LTEInterface();
        public LTEInterface LTEInterface
        {
            get => _lTEInterface;
            set => SetProperty(ref _lTEInterface, value);
        }

        /// <summary>
        /// 有効なインターフェースの優先順位(先頭が最優先)
        /// </summary>
        public ObservableCollection<NetworkInterface> InterfacesPriority { get; } = new ObservableCollection<NetworkInterface>();

        /// <summary>
        /// 設定を読み込む。読み込めなかったインターフェースは初期値のまま
        /// </summary>
        /// <param name="configDir">設定用フォルダ</param>
        /// <param name="failedReadConfigs">読み取りエラーのファイル名のリスト</param>
        /// <param name="deviceType">機器種別</param>
        /// <returns>読み取った設定</returns>
        public static NetworkModel ReadConfig(string configDir, List<string> failedReadConfigs, DeviceTypes deviceType)
        {
            var network = new NetworkModel();
            // Each reader records its own file name before rethrowing, so one failure is only
            // logged here and the other files still load.
            AppHelper.SafeExecute(() => network.EthInterface = EthInterface.ReadConfig(configDir, failedReadConfigs), AppLog.Error);
            AppHelper.SafeExecute(() => network.WlanInterface = WlanInterface.ReadConfig(configDir, failedReadConfigs), AppLog.Error);
            AppHelper.SafeExecute(() => network.LTEInterface = LTEInterface.ReadConfig(configDir, failedReadConfigs), AppLog.Error);

            network.Interfaces()
                .Where(x => x.nm.IsEnabled)
                .OrderBy(x => x.nm.Metric)
                .ForEach(x => network.InterfacesPriority.Add(new NetworkInterface { InterfaceType = x.type }));
            return network;
        }

        /// <summary>
        /// 設定を出力する。優先順位をメトリックに、ホスト名をdhcp-hostnameにする
        /// </summary>
        /// <param name="configDir">設定用フォルダ</param>
        /// <param name="failedWriteConfigs">書き込みエラーのファイル名のリスト</param>
        /// <param name="deviceType">機器種別</param>
        /// <param name="hostName">ホスト名</param>
        public void WriteConfig(string configDir, List<string> failedWriteConfigs, DeviceTypes deviceType, string hostName)
        {
            // The first in the list gets 100, the next 200 and so on; a lower metric is used first.
            InterfacesPriority.Select((x, index) => (x, index))
                .ForEach(item => GetInterface(item.x.InterfaceType).Metric = (item.index + 1) * 100);

            Interfaces().ForEach(x => x.nm.DhcpHostname = hostName);
            // Each writer records its own file name before rethrowing, so one failure is only
            // logged here and the others are still written.
            AppHelper.SafeExecute(() => EthInterface.WriteConfig(configDir, failedWriteConfigs), AppLog.Error);
            AppHelper.SafeExecute(() => WlanInterface.WriteConfig(configDir, failedWriteConfigs), AppLog.Error);
            AppHelper.SafeExecute(() => LTEInterface.WriteConfig(configDir, failedWriteConfigs), AppLog.Error);
        }

        /// <summary>有線LANの有効・無効を優先順位に反映する</summary>
        public void SwitchInterfacesPriorityEth()
        {
            SwitchInterfacesPriority(EthInterface, NetworkInterfaceTypes.Eth);
        }

        /// <summary>無線LANの有効・無効を優先順位に反映する</summary>
        public void SwitchInterfacesPriorityWlan()
        {
            SwitchInterfacesPriority(WlanInterface, NetworkInterfaceTypes.Wlan);
        }

        /// <summary>LTEの有効・無効を優先順位に反映する</summary>
        public void SwitchInterfacesPriorityLTE()
        {
            SwitchInterfacesPriority(LTEInterface, NetworkInterfaceTypes.LTE);
        }

        /// <summary>選択されたインターフェースの優先順位を上げる</summary>
        public void UpInterface()
        {
            MoveInterface(-1);
        }

        /// <summary>選択されたインターフェースの優先順位を下げる</summary>
        public void DownInterface()
        {
            MoveInterface(1);
        }

        private (NMBase nm, NetworkInterfaceTypes type)[] Interfaces()
        {
            return new (NMBase, NetworkInterfaceTypes)[]
            {
                (EthInterface, NetworkInterfaceTypes.Eth),
                (WlanInterface, NetworkInterfaceTypes.Wlan),
                (LTEInterface, NetworkInterfaceTypes.LTE),
            };
        }

        private NMBase GetInterface(NetworkInterfaceTypes type)
        {
            return Interfaces().First(x => x.type == type).nm;
        }

        /// <summary>
        /// An enabled interface that is not listed is appended last; a disabled one is taken out.
        /// </summary>
        private void SwitchInterfacesPriority(NMBase nm, NetworkInterfaceTypes type)
        {
            var listed = InterfacesPriority.FirstOrDefault(x => x.InterfaceType == type);
            if (nm.IsEnabled && listed == null)
            {
                InterfacesPriority.Add(new NetworkInterface { InterfaceType = type });
            }
            else if (!nm.IsEnabled && listed != null)
            {
                InterfacesPriority.Remove(listed);
            }
        }

        private void MoveInterface(int offset)
        {
            var selected = InterfacesPriority.Where(x => x.IsSelected).ToList();
            if (selected.Count != 1)
            {
                throw new ApplicationException("優先順位を変更するインターフェースを1つ選択してください。");
            }
            var index = InterfacesPriority.IndexOf(selected[0]);
            // At either end of the list nothing moves.
            if (index + offset < 0 || index + offset >= InterfacesPriority.Count) { return; }
            InterfacesPriority.Move(index, index + offset);
        }
    }
}
