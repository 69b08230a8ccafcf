/*
 * Loads and saves the Wi-Fi NetworkManager connection file through NMBase. It maps keys from the
 * wifi and wifi-security sections. The psk key is bound to the Psk string, and a separate PSK
 * object carries the password for editing. After a read, the hook copies Psk into PSK.Password and
 * defaults a negative metric to 600. Before a write, the hook copies the password back, so edits
 * made through PSK reach the file. A read has no template fallback, and a disabled interface is
 * saved by deleting its file.
 */
using IniParser;
using System;
using System.Collections.Generic;
using System.IO;

namespace ConfigEditor.Model
{
    public class WlanInterface : NMBase
    {
        private const string CON_WLAN_CONFIG_NAME = "con-wlan0.nmconnection";
        private const ushort DEFAULT_WLAN_METRIC = 600;

        private const string WIFI = "wifi";
        private const string WIFI_SECURITY = "wifi-security";

        private string _macAddressBlacklist = "";
        private string _mode = "";
        private string _ssid = "";
        private string _keyMgmt = "";
        private string _psk = "";

        [IniData(WIFI, Key = "mac-address-blacklist")]
        public string MacAddressBlacklist
        {
            get => _macAddressBlacklist;
            set => SetProperty(ref _macAddressBlacklist, value);
        }

        [IniData(WIFI, Key = "mode")]
        public string Mode
        {
            get => _mode;
            set => SetProperty(ref _mode, value);
        }

        [IniData(WIFI, Key = "ssid", CanEdit = true)]
        public string SSID
        {
            get => _ssid;
            set => SetProperty(ref _ssid, value);
        }

        [IniData(WIFI_SECURITY, Key = "key-mgmt")]
        public string KeyMgmt
        {
            get => _keyMgmt;
            set => SetProperty(ref _keyMgmt, value);
        }

        /// <summary>
        /// Raw psk value from the file; it is synchronised with PSK.Password only inside the read
        /// and write hooks.
        /// </summary>
        [IniData(WIFI_SECURITY, Key = "psk", CanEdit = true)]
        public string Psk
        {
            get => _psk;
            set => SetProperty(ref _psk, value);
        }

        /// <summary>
        /// Separate editable object for the password; it is created up front so the copy in
        /// AfterReadFile has a target.
        /// </summary>
        private PSK _pSK = new PSK();

        public PSK PSK
        {
            get => _pSK;
            set => SetProperty(ref _pSK, value);
        }

        public static WlanInterface ReadConfig(string configDir, List<string> failedReadConfigs)
        {
            try
            {
                // A missing Wi-Fi file is a failure here: it is listed and rethrown like any other
                // error.
                return NMBase.ReadConfig<WlanInterface>(Path.Combine(configDir, CON_WLAN_CONFIG_NAME));
            }
            catch (Exception e)
            {
                failedReadConfigs.Add(CON_WLAN_CONFIG_NAME);
                throw e;
            }
        }

        public void WriteConfig(string configDir, List<string> failedWriteConfigs)
        {
            try
            {
                var filePath = Path.Combine(configDir, CON_WLAN_CONFIG_NAME);
                // Disabling Wi-Fi deletes its connection file instead of writing it.
                if (!IsEnabled)
                {
                    File.Delete(filePath);
                    return;
                }
                this.WriteConfig<WlanInterface>(filePath);
            }
            catch (Exception e) 
            {
                failedWriteConfigs.Add(CON_WLAN_CONFIG_NAME);
                throw e;
            }
        }

        public override void AfterReadFile()
        {
            base.AfterReadFile();
            // A negative metric is replaced with 600, for example -1 becomes 600.
            if (Metric < 0)
            {
                Metric = DEFAULT_WLAN_METRIC;
            }
            // Runs after the base hook, so Psk already holds the value that was read.
            PSK.Password = Psk;
        }

        public override void BeforeWriteFile()
        {
            base.BeforeWriteFile();
            if (IniData == null)
            {
                var path = Path.Combine(AppPath.ResourcesDir, CON_WLAN_CONFIG_NAME);
                var parser = new FileIniDataParser();
                IniData = parser.ReadFile(path);
            }
            // Copies the edited password back before writing; a null password is written as an
            // empty string.
            Psk = PSK.Password ?? "";
        }

        /// <summary>
        /// Copies only the enabled flag, addressing method, IP address, netmask and gateway from
        /// the other instance; SSID, password and metric are left unchanged.
        /// </summary>
        public void InterfacesOverWrite(WlanInterface wlanInterface)
        {
            IsEnabled = wlanInterface.IsEnabled;
            IsManualMethod = wlanInterface.IsManualMethod;
            IPAddress = wlanInterface.IPAddress;
            Netmask = wlanInterface.Netmask;
            DefaultGateway = wlanInterface.DefaultGateway;
        }
    }
}
