/*
 * Tests NetworkModel and NetworkViewModel for the eth, wlan and LTE interfaces. ReadConfig reads
 * the NetworkManager keyfiles con-eth0, con-wlan0 and gsm-cdc-wdm0 from a config folder, adds the
 * names of files it cannot parse to a failure list, and builds InterfacesPriority from the enabled
 * interfaces, lower route-metric first. WriteConfig writes each enabled interface with a metric
 * from its place in that order and the given host name as dhcp-hostname, and deletes the file of a
 * disabled one. Order gives the interface types in priority order for the asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConfigEditor.Model;
using ConfigEditor.ViewModel;
using Xunit;

namespace ConfigEditor.Tests
{
    /// <summary>The network tab: interfaces, their order and its validation.</summary>
    public class NetworkTests
    {
        private static NetworkInterfaceTypes[] Order(NetworkModel network) =>
            network.InterfacesPriority.Select(x => x.InterfaceType).ToArray();

        [Fact]
        public void ReadConfig_MoveUpAndWrite_SwapsMetricsAndDeletesSwitchedOffFile()
        {
            using var drive = new TestDrive();
            // Without its keyfile wlan reads as disabled; LTE's metric is lowered to 200, which
            // still leaves it behind eth.
            File.Delete(Path.Combine(drive.ConfigDir, "con-wlan0.nmconnection"));
            drive.Write("gsm-cdc-wdm0.nmconnection", drive.Read("gsm-cdc-wdm0.nmconnection").Replace("route-metric=700", "route-metric=200"));
            var failed = new List<string>();

            var network = NetworkModel.ReadConfig(drive.ConfigDir, failed, DeviceTypes.GatewayV2);

            Assert.Empty(failed);
            // The eth keyfile gives a manual address with a 24-bit netmask and a default gateway.
            Assert.True(network.EthInterface.IsManualMethod);
            Assert.Equal(24u, network.EthInterface.Netmask);
            Assert.Equal("192.168.10.1", network.EthInterface.DefaultGateway);
            Assert.False(network.WlanInterface.IsEnabled);
            Assert.Equal(new[] { NetworkInterfaceTypes.Eth, NetworkInterfaceTypes.LTE }, Order(network));

            // Moving the selected LTE up puts it first; the write then gives it route-metric 100
            // and eth 200, and puts the host name in LTE's keyfile too.
            network.InterfacesPriority[1].IsSelected = true;
            network.UpInterface();
            network.WriteConfig(drive.ConfigDir, failed, DeviceTypes.GatewayV2, "new-name");

            Assert.Empty(failed);
            Assert.Contains("route-metric = 100", drive.Read("gsm-cdc-wdm0.nmconnection"));
            Assert.Contains("route-metric = 200", drive.Read("con-eth0.nmconnection"));
            Assert.Contains("dhcp-hostname = new-name", drive.Read("gsm-cdc-wdm0.nmconnection"));
            var reread = NetworkModel.ReadConfig(drive.ConfigDir, failed, DeviceTypes.GatewayV2);
            Assert.Equal(new[] { NetworkInterfaceTypes.LTE, NetworkInterfaceTypes.Eth }, Order(reread));
            Assert.Equal("192.168.10.20", reread.EthInterface.IPAddress);

            // Turning LTE off and calling its switch removes it from the order, so the next write
            // deletes its keyfile.
            reread.LTEInterface.IsEnabled = false;
            reread.SwitchInterfacesPriorityLTE();
            reread.WriteConfig(drive.ConfigDir, failed, DeviceTypes.GatewayV2, "new-name");

            Assert.False(File.Exists(Path.Combine(drive.ConfigDir, "gsm-cdc-wdm0.nmconnection")));
        }

        [Fact]
        public void ReadConfig_UnreadableFile_IsRecordedAndOthersStillLoad()
        {
            using var drive = new TestDrive();
            // A route-metric that is not a number fails only that file; wlan is left out of the
            // order while eth and LTE still load.
            drive.Write("con-wlan0.nmconnection", "[ipv4]\nmethod=auto\nroute-metric=x\n");
            var failed = new List<string>();

            var network = NetworkModel.ReadConfig(drive.ConfigDir, failed, DeviceTypes.GatewayV2);

            Assert.Equal(new[] { "con-wlan0.nmconnection" }, failed);
            Assert.Equal(new[] { NetworkInterfaceTypes.Eth, NetworkInterfaceTypes.LTE }, Order(network));
        }

        [Fact]
        public void ReadConfig_SparseKeyfiles_AreReadAndWrittenKeepingTheirMethod()
        {
            using var drive = new TestDrive();
            // Trimmed keyfiles: eth with only address1 and method, wlan with method=disabled, and
            // LTE with no ipv4 section at all.
            drive.Write("con-eth0.nmconnection", "[connection]\nid=con-eth0\n\n[ipv4]\naddress1=192.168.10.20/24\nmethod=manual\n");
            drive.Write("con-wlan0.nmconnection", drive.Read("con-wlan0.nmconnection").Replace("method=auto\nroute", "method=disabled\nroute"));
            drive.Write("gsm-cdc-wdm0.nmconnection", "[connection]\nid=gsm-cdc-wdm0\n\n[gsm]\napn=sample.apn\n");
            var failed = new List<string>();

            var network = NetworkModel.ReadConfig(drive.ConfigDir, failed, DeviceTypes.GatewayV2);
            network.WriteConfig(drive.ConfigDir, failed, DeviceTypes.GatewayV2, "new-name");

            Assert.Empty(failed);
            // The address and /24 come from address1; no gateway line gives "". Wlan set to
            // disabled still joins the order, its method is written back as disabled, and LTE with
            // no method is written as auto.
            Assert.Equal(("192.168.10.20", 24u, ""), (network.EthInterface.IPAddress, network.EthInterface.Netmask, network.EthInterface.DefaultGateway));
            Assert.Equal(new[] { NetworkInterfaceTypes.Eth, NetworkInterfaceTypes.Wlan, NetworkInterfaceTypes.LTE }, Order(network));
            Assert.Contains("method = disabled", drive.Read("con-wlan0.nmconnection"));
            Assert.Contains("method = auto", drive.Read("gsm-cdc-wdm0.nmconnection"));
        }

        [Fact]
        public void SwitchInterfacesPriority_AppendsEnabledAndRemovesDisabled()
        {
            var network = new NetworkModel();

            // Each switch call appends an enabled interface to the end, so the order follows the
            // calls; switching with the interface off removes it.
            network.WlanInterface.IsEnabled = true;
            network.SwitchInterfacesPriorityWlan();
            network.EthInterface.IsEnabled = true;
            network.SwitchInterfacesPriorityEth();
            Assert.Equal(new[] { NetworkInterfaceTypes.Wlan, NetworkInterfaceTypes.Eth }, Order(network));

            network.WlanInterface.IsEnabled = false;
            network.SwitchInterfacesPriorityWlan();
            Assert.Equal(new[] { NetworkInterfaceTypes.Eth }, Order(network));
        }

        [Fact]
        public void UpDownInterface_NeedsOneSelectionAndStopsAtTheEnd()
        {
            var network = new NetworkModel();
            network.InterfacesPriority.Add(new NetworkInterface { InterfaceType = NetworkInterfaceTypes.Eth });
            network.InterfacesPriority.Add(new NetworkInterface { InterfaceType = NetworkInterfaceTypes.LTE, IsSelected = true });

            // LTE is already last, so DownInterface leaves the order as it was; with nothing
            // selected UpInterface throws ApplicationException.
            network.DownInterface();
            Assert.Equal(new[] { NetworkInterfaceTypes.Eth, NetworkInterfaceTypes.LTE }, Order(network));

            network.InterfacesPriority[1].IsSelected = false;
            Assert.Throws<ApplicationException>(() => network.UpInterface());
        }

        [Fact]
        public void NetworkViewModel_BadFixedAddress_IsAnErrorOnlyWhileEnabledAndFixed()
        {
            var vm = new NetworkViewModel(new NetworkModel());
            vm.IsEnabledEth.Value = true;
            vm.IsFixedIPEth.Value = true;

            // An octet of 256 is an error only while eth is both enabled and on a fixed address;
            // clearing either flag clears HasError.
            vm.IPAddressEth.Value = "192.168.10.256";
            Assert.True(vm.HasError.Value);

            vm.IsFixedIPEth.Value = false;
            Assert.False(vm.HasError.Value);

            vm.IsFixedIPEth.Value = true;
            vm.IsEnabledEth.Value = false;
            Assert.False(vm.HasError.Value);
        }
    }
}
