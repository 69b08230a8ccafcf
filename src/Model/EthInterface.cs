/*
 * Loads and saves the wired Ethernet NetworkManager connection file through the generic helpers in
 * NMBase. A read falls back to the bundled template in the resources directory when the file is
 * missing. Any other read or write failure adds the file name to the caller's list and rethrows.
 * The two hooks run around file access: after a read, a negative metric becomes 100; before a
 * write, the template is loaded as IniData if none exists.
 */
using IniParser;
using IniParser.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace ConfigEditor.Model
{
    public class EthInterface : NMBase
    {
        private const string CON_ETH_CONFIG_NAME = "con-eth0.nmconnection";
        private const ushort DEFAULT_ETH_METRIC = 100;

        private const string ETHERNET = "ethernet";

        private string _macAddressBlacklist = "";

        /// <summary>
        /// Maps to the mac-address-blacklist key in the ethernet section of the connection file.
        /// </summary>
        [IniData(ETHERNET, Key = "mac-address-blacklist")]
        public string MacAddressBlacklist
        {
            get => _macAddressBlacklist;
            set => SetProperty(ref _macAddressBlacklist, value);
        }

        public static EthInterface ReadConfig(string configDir, List<string> failedReadConfigs)
        {
            var templatePath = Path.Combine(AppPath.ResourcesDir, CON_ETH_CONFIG_NAME);
            try
            {
                return NMBase.ReadConfig<EthInterface>(Path.Combine(configDir, CON_ETH_CONFIG_NAME));
            }
            catch (FileNotFoundException)
            {
                // A missing file is not a failure: the template's values are used and nothing is
                // added to the list.
                return NMBase.ReadConfig<EthInterface>(templatePath);
            }
            catch (Exception e)
            {
                failedReadConfigs.Add(CON_ETH_CONFIG_NAME);
                throw e;
            }
        }

        public void WriteConfig(string configDir, List<string> failedWriteConfigs)
        {
            try
            {
                var filePath = Path.Combine(configDir, CON_ETH_CONFIG_NAME);
                // A disabled interface is saved by removing its connection file instead of writing
                // it.
                if (!this.IsEnabled)
                {
                    File.Delete(filePath);
                    return;
                }
                this.WriteConfig<EthInterface>(filePath);
            }
            catch (Exception e)
            {
                failedWriteConfigs.Add(CON_ETH_CONFIG_NAME);
                throw e;
            }
        }
        public override void AfterReadFile()
        {
            base.AfterReadFile();
            // A negative metric is treated as unset, so the Ethernet default of 100 is used.
            if (Metric < 0)
            {
                Metric = DEFAULT_ETH_METRIC;
            }
        }

        public override void BeforeWriteFile()
        {
            base.BeforeWriteFile();
            // With no parsed data from a read, the template is the base that the property values
            // are written onto.
            if (IniData == null)
            {
                var path = Path.Combine(AppPath.ResourcesDir, CON_ETH_CONFIG_NAME);
                var parser = new FileIniDataParser();
                IniData = parser.ReadFile(path);
            }
        }
    }
}
