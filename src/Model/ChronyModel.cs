/*
 * Reads chrony.conf from a config folder into a model whose four time-server values can be edited
 * and bound, then writes it back, rewriting only the HOST, DEFAULT_POLLING, SERVER and LINUX lines
 * of the kept line list. ReadConfig and WriteConfig wrap the file-level methods: a failure is
 * logged and the file name is added to the caller's list instead of being thrown. A model whose
 * read failed keeps ChronyConfig null, so WriteChronyConfig then takes the chrony.conf in the
 * resources folder as the template and fills in the current values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace ConfigEditor.Model
{
    /// <summary>
    /// Keeps every line of chrony.conf, KEY=VALUE lines like modules.conf, so that unknown lines
    /// survive a round trip, and exposes only the time server's four values for editing.
    /// </summary>
    public class ChronyModel : ObservableObject
    {
        /// <summary>
        /// 設定ファイル名
        /// </summary>
        private static readonly string chronyConfigName = "chrony.conf";

        /// <summary>
        /// Each prefix includes '=', so only a key followed directly by '=' is matched; after
        /// trimming, a line such as "HOST =x" matches none and is kept unchanged.
        /// </summary>
        private static readonly string host = "HOST=";
        private static readonly string defaultPolling = "DEFAULT_POLLING=";
        private static readonly string server = "SERVER=";
        private static readonly string linux = "LINUX=";

        /// <summary>
        /// The defaults are the template's values.
        /// </summary>
        private bool _isDefaultPolling = true;

        public bool IsDefaultPolling
        {
            get { return _isDefaultPolling; }
            set { SetProperty(ref _isDefaultPolling, value); }
        }

        private bool _isServer = true;

        public bool IsServer
        {
            get { return _isServer; }
            set { SetProperty(ref _isServer, value); }
        }

        private bool _isLinux = true;

        public bool IsLinux
        {
            get { return _isLinux; }
            set { SetProperty(ref _isLinux, value); }
        }

        private string _host = "";

        public string Host
        {
            get { return _host; }
            set { SetProperty(ref _host, value); }
        }

        /// <summary>
        /// The file's lines in order, each untrimmed as split; null until a read succeeds or the
        /// template is loaded on write.
        /// </summary>
        public string[] ChronyConfig { get; set; }

        /// <summary>
        /// chrony.confを読む
        /// </summary>
        /// <param name="configDir">設定用フォルダ</param>
        /// <param name="failedReadConfigs">読み取りエラーのファイル名のリスト</param>
        /// <returns>読み取った設定</returns>
        public static ChronyModel ReadConfig(string configDir, List<string> failedReadConfigs)
        {
            // On failure this default instance is returned: empty Host, all three flags true, and
            // ChronyConfig null.
            ChronyModel chrony = new ChronyModel();
            try {
                chrony = ReadChronyConfig(Path.Combine(configDir, chronyConfigName));
            } catch (Exception e) {
                AppLog.Error(e.Message, e);
                failedReadConfigs.Add(chronyConfigName);
            }
            return chrony;
        }

        /// <summary>
        /// chrony.confを読み込む
        /// </summary>
        /// <param name="configPath">設定ファイルパス</param>
        /// <returns>読み取った設定</returns>
        public static ChronyModel ReadChronyConfig(string configPath) {
            using (var stream = new FileStream(configPath, FileMode.Open, FileAccess.Read)) {
                // Trim drops leading and trailing blank lines, so each write ends the file with
                // exactly one newline instead of adding more on every round trip.
                string[] readConfigArray = new StreamReader(stream).ReadToEnd().Trim().SplitNewLine();
                ChronyModel chrony = new ChronyModel();
                readConfigArray.ForEach(line =>
                {
                    line = line.Trim();
                    // Only the exact value "1" means on.
                    if (line.StartsWith(host)) {
                        // Split('=')[1] takes the text up to any second '=': "HOST=a=b" gives "a",
                        // and "HOST=" gives an empty string.
                        chrony.Host = line.Split('=')[1];
                    }
                    else if (line.StartsWith(defaultPolling)) {
                        chrony.IsDefaultPolling = line.Split('=')[1] == "1";
                    }
                    else if (line.StartsWith(server)) {
                        chrony.IsServer = line.Split('=')[1] == "1";
                    }
                    else if (line.StartsWith(linux)) {
                        chrony.IsLinux = line.Split('=')[1] == "1";
                    }
                });
                // The untrimmed lines, including any not recognised, are kept so WriteChronyConfig
                // can rewrite them in place.
                chrony.ChronyConfig = readConfigArray;
                return chrony;
            }
        }

        /// <summary>
        /// 設定を出力する
        /// </summary>
        /// <param name="configDir">設定用フォルダ</param>
        /// <param name="failedWriteConfigs">書き込みエラーのファイル名のリスト</param>
        public void WriteConfig(string configDir, List<string> failedWriteConfigs)
        {
            try {
                this.WriteChronyConfig(Path.Combine(configDir, chronyConfigName));
            } catch (Exception e) {
                AppLog.Error(e.Message, e);
                failedWriteConfigs.Add(chronyConfigName);
            }
        }

        /// <summary>
        /// chrony.confに出力する
        /// </summary>
        /// <param name="configPath">設定ファイルパス</param>
        public void WriteChronyConfig(string configPath) {
            // Once loaded, the template stays on this instance, so later writes reuse it.
            if (this.ChronyConfig == null) {
                //設定がない場合は、resources内のchrony.confを雛型にする。
                this.ChronyConfig = File.ReadAllText(Path.Combine(AppPath.ResourcesDir, chronyConfigName)).Trim().SplitNewLine();
            }
            List<string> chronyConfig = new List<string>();
            this.ChronyConfig.ForEach(line =>
            {
                // Matched on the trimmed line as when reading; the line keeps its indentation.
                string trimmed = line.Trim();
                if (trimmed.StartsWith(host)) {
                    line = ModulesModel.ReplaceValue(line, this.Host);
                }
                else if (trimmed.StartsWith(defaultPolling)) {
                    line = ModulesModel.ReplaceValue(line, this.IsDefaultPolling ? "1" : "0");
                }
                else if (trimmed.StartsWith(server)) {
                    line = ModulesModel.ReplaceValue(line, this.IsServer ? "1" : "0");
                }
                else if (trimmed.StartsWith(linux)) {
                    line = ModulesModel.ReplaceValue(line, this.IsLinux ? "1" : "0");
                }
                // Every line is added, matched or not, so the count and order of lines stay as
                // read.
                chronyConfig.Add(line);
            });

            // Lines are joined with "\n" whatever line endings the source had, plus one final
            // newline: the lines a, b and c become "a\nb\nc\n".
            File.WriteAllText(configPath, string.Join("\n", chronyConfig) + "\n");
        }
    }
}
