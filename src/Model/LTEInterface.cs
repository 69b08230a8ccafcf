/*
 * Loads and saves the LTE (gsm) NetworkManager connection file through the helpers in NMBase. It
 * exposes the APN, username and password keys of the gsm section, all marked editable. Unlike
 * Ethernet, a read has no template fallback: any failure, including a missing file, records the
 * file name in the caller's list and rethrows. Writing deletes the file when the interface is
 * disabled. After a read, a negative metric defaults to 700; before a write, the template supplies
 * IniData if none was read.
 */
using IniParser;
using System;
using System.Collections.Generic;
using System.IO;

namespace ConfigEditor.Model
{
    public class LTEInterface : NMBase
    {
        private const string CON_LTE_CONFIG_NAME = "gsm-cdc-wdm0.nmconnection";
        private const ushort DEFAULT_LTE_METRIC = 700;

        private const string GSM = "gsm";

        private string _apn;
        private string _username;
        /// <summary>
        /// Only the password starts as an empty string; APN and username stay null until a file is
        /// read or the user edits them.
        /// </summary>
        private string _password = "";

        [IniData(GSM, Key = "apn", CanEdit = true)]
        public string APN
        {
            get => _apn;
            set => SetProperty(ref _apn, value);
        }
        [IniData(GSM, Key = "username", CanEdit = true)]
        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }
        [IniData(GSM, Key = "password", CanEdit = true)]
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public static LTEInterface ReadConfig(string configDir, List<string> failedReadConfigs)
        {
            try
            {
                return NMBase.ReadConfig<LTEInterface>(Path.Combine(configDir, CON_LTE_CONFIG_NAME));
            }
            catch (Exception e)
            {
                // The file name goes into the list before rethrowing, so the caller can report
                // which files failed.
                failedReadConfigs.Add(CON_LTE_CONFIG_NAME);
                throw e;
            }
        }

        public void WriteConfig(string configDir, List<string> failedWriteConfigs)
        {
            try
            {
                var filePath = Path.Combine(configDir, CON_LTE_CONFIG_NAME);
                // Disabling LTE removes its connection file rather than writing it with a disabled
                // flag.
                if (!IsEnabled)
                {
                    File.Delete(filePath);
                    return;
                }
                this.WriteConfig<LTEInterface>(filePath);
            }
            catch (Exception e)
            {
                failedWriteConfigs.Add(CON_LTE_CONFIG_NAME);
                throw e;
            }
        }

        public override void AfterReadFile()
        {
            base.AfterReadFile();
            // A negative metric means none was set; 700 is used, for example a read metric of -1
            // becomes 700.
            if (Metric < 0)
            {
                Metric = DEFAULT_LTE_METRIC;
            }
        }

        public override void BeforeWriteFile()
        {
            base.BeforeWriteFile();
            // A null IniData means nothing was read, so the bundled template provides the base
            // that is written out.
            if (IniData == null)
            {
                var path = Path.Combine(AppPath.ResourcesDir, CON_LTE_CONFIG_NAME);
                var parser = new FileIniDataParser();
                IniData = parser.ReadFile(path);
            }
        }
    }
}
