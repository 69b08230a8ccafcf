/*
 * Reads two on/off flags, GATEWAY_ENABLE and PCONV_ENABLE, from modules.conf and keeps every line
 * of the file so it can be written back. Reading stores the lines in ModulesConfig and sets the
 * flags. Writing walks those same lines, replaces the value after '=' on the two matching lines
 * and copies every other line unchanged. If no file was read, the copy in the resources folder
 * serves as the template. The folder-level methods log any exception and add the file name to the
 * caller's list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConfigEditor.ViewModel;
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace ConfigEditor.Model
{
    public class ModulesModel : ObservableObject
    {
        /// <summary>
        /// 設定ファイル名
        /// </summary>
        private static readonly string modulesConfigName = "modules.conf";

        /// <summary>
        /// The '=' in each prefix keeps similar keys from matching, so "GATEWAY_ENABLED=1" is not
        /// taken as this flag.
        /// </summary>
        private static readonly string gatewayEnable = "GATEWAY_ENABLE=";
        private static readonly string pconvEnable = "PCONV_ENABLE=";

        private bool _isEnabledGateway;

        public bool IsEnabledGateway
        {
            get { return _isEnabledGateway; }
            set { SetProperty(ref _isEnabledGateway, value); }
        }

        private bool _isEnabledPconv;

        public bool IsEnabledPconv
        {
            get { return _isEnabledPconv; }
            set { SetProperty(ref _isEnabledPconv, value); }
        }

        /// <summary>
        /// The raw lines as read. Each line keeps its own indentation, and the array is null until
        /// a read succeeds.
        /// </summary>
        public string[] ModulesConfig { get; set; }

        /// <summary>
        /// modules.confを読む
        /// </summary>
        /// <param name="configDir">設定用フォルダ</param>
        /// <param name="failedReadConfigs">読み取りエラーのファイル名のリスト</param>
        /// <returns>読み取った設定</returns>
        public static ModulesModel ReadConfig(string configDir, List<string> failedReadConfigs)
        {
            // If the read fails, ModulesConfig stays null, so a later write falls back to the
            // resource template.
            ModulesModel modules = new ModulesModel();
            try {
                modules = ReadModulesConfig(Path.Combine(configDir, modulesConfigName));
            } catch (Exception e) {
                AppLog.Error(e.Message, e);
                failedReadConfigs.Add(modulesConfigName);
            }
            return modules;
        }
        /// <summary>
        /// modules.confを読み込む
        /// </summary>
        /// <param name="configPath">設定ファイルパス</param>
        /// <returns>読み取った設定</returns>
        public static ModulesModel ReadModulesConfig(string configPath) {
            using (var stream = new FileStream(configPath, FileMode.Open, FileAccess.Read)) {
                return ReadModulesConfig(stream);
            }
        }

        /// <summary>
        /// modules.confを読み込む
        /// </summary>
        /// <param name="stream">設定ファイルストリーム</param>
        /// <returns>読み取った設定</returns>
        public static ModulesModel ReadModulesConfig(Stream stream) { 
            ModulesModel modules = new ModulesModel();

            // The whole text is trimmed before it is split, so blank lines at the start and end of
            // the file are dropped.
            string[] readConfigArray = new StreamReader(stream).ReadToEnd().Trim().SplitNewLine();
            readConfigArray.ForEach(line =>
            {
                line = line.Trim();
                if (line.StartsWith(gatewayEnable)) {
                    // Only the exact value "1" turns the flag on. "GATEWAY_ENABLE=0",
                    // "GATEWAY_ENABLE=true" and "GATEWAY_ENABLE=" all give false. A flag missing
                    // from the file stays false.
                    modules.IsEnabledGateway = line.Split('=')[1] == "1";
                }
                else if (line.StartsWith(pconvEnable)) {
                    modules.IsEnabledPconv = line.Split('=')[1] == "1";
                }
            });

            // The untrimmed lines are kept, so comments and any other keys come back unchanged on
            // write.
            modules.ModulesConfig = readConfigArray;

            return modules;
        }

        /// <summary>
        /// 設定を出力する
        /// </summary>
        /// <param name="configDir">設定用フォルダ</param>
        /// <param name="failedWriteConfigs">書き込みエラーのファイル名のリスト</param>
        public void WriteConfig(string configDir, List<string> failedWriteConfigs)
        {
            try {
                string configPath = Path.Combine(configDir, modulesConfigName);
                this.WriteModulesConfig(configPath);
            } catch (Exception e) {
                AppLog.Error(e.Message, e);
                failedWriteConfigs.Add(modulesConfigName);
            }
        }

        /// <summary>
        /// modules.confに出力する
        /// </summary>
        /// <param name="configPath">設定ファイルパス</param>
        public void WriteModulesConfig(string configPath) {
            using (var stream = new FileStream(configPath, FileMode.Create, FileAccess.Write)) {
                WriteModulesConfig(stream);
            }
        }

        /// <summary>
        /// modules.confに出力する
        /// </summary>
        /// <param name="stream">設定ファイルストリーム</param>
        public void WriteModulesConfig(Stream stream) {
            if (this.ModulesConfig == null) { 
                //設定がない場合は、resources内のmodules.confを出力する。
                this.ModulesConfig = File.ReadAllText(Path.Combine(AppPath.ResourcesDir, modulesConfigName)).SplitNewLine();
            }
            List<string> modulesConfig = new List<string>();

            // Lines are copied into a new list, so ModulesConfig itself keeps the values it was
            // read with.
            this.ModulesConfig.ForEach(line =>
            {
                // Matched on the trimmed line as when reading; the line keeps its indentation.
                string trimmed = line.Trim();
                if (trimmed.StartsWith(gatewayEnable)) {
                    line = ReplaceValue(line, this.IsEnabledGateway ? "1" : "0");
                }
                else if (trimmed.StartsWith(pconvEnable)) {
                    line = ReplaceValue(line, this.IsEnabledPconv ? "1" : "0");
                }
                modulesConfig.Add(line);
            });

            // Setting NewLine to "\n" gives LF line endings, and WriteLine also ends the last line
            // with a newline. The writer is not disposed, so Flush is what puts the text into the
            // stream.
            StreamWriter sw = new StreamWriter(stream) {NewLine = "\n"};
            modulesConfig.ForEach(line => {
                sw.WriteLine(line);
            });
            sw.Flush();
        }

        /// <summary>
        /// Only the part between the first and second '=' is replaced; the key, its indentation and
        /// any later parts stay. For example, ("  PCONV_ENABLE=0", "1") gives "  PCONV_ENABLE=1",
        /// and "K=0=x" with "1" gives "K=1=x".
        /// </summary>
        internal static string ReplaceValue(string line, string value)
        {
            var parts = line.Split('=');
            parts[1] = value;
            return String.Join("=", parts);
        }
    }
}
