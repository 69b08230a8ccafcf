/*
 * Loads and saves the host name, which is the whole text of hostname.conf. ReadConfig and
 * WriteConfig take a folder and call the overloads that take a path, which open the file and pass
 * it to the overloads that work on a stream. At the folder level, any exception is logged and the
 * file name is added to the caller's failure list instead of being thrown. This lets a batch of
 * configuration files carry on past one bad file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ConfigEditor.ViewModel;
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace ConfigEditor.Model
{
    public class HostNameModel : ObservableObject
    {
        /// <summary>
        /// 設定ファイル名
        /// </summary>
        private static readonly string hostNameConfigName = "hostname.conf";

        private string _hostName;

        public string HostName
        {
            get { return _hostName; }
            set { SetProperty(ref _hostName, value); }
        }

        /// <summary>
        /// 設定を読み込む。
        /// </summary>
        /// <param name="configDir">設定用フォルダ</param>
        /// <param name="failedReadConfigs">読み取りエラーのファイル名のリスト</param>
        /// <returns>読み取った設定</returns>
        public static HostNameModel ReadConfig(string configDir, List<string> failedReadConfigs)
        {
            // If the read fails, this empty model is returned and HostName stays null.
            HostNameModel hostNameConfig = new HostNameModel();
            try {
                hostNameConfig = HostNameModel.ReadHostNameConfig(Path.Combine(configDir, hostNameConfigName));
            } catch (Exception e) {
                AppLog.Error(e.Message, e);
                failedReadConfigs.Add(hostNameConfigName);
            }
            return hostNameConfig;
        }

        /// <summary>
        /// hostname.confを読み込む
        /// </summary>
        /// <param name="configPath">設定ファイルパス</param>
        public static HostNameModel ReadHostNameConfig(string configPath) {
            // FileMode.Open throws if the file is missing, and ReadConfig turns that into a
            // failure entry.
            using (var stream = new FileStream(configPath, FileMode.Open, FileAccess.Read)) {
                return ReadHostNameConfig(stream);
            }
        }

        /// <summary>
        /// hostname.confを読み込む
        /// </summary>
        /// <param name="stream">設定ファイルストリーム</param>
        internal static HostNameModel ReadHostNameConfig(Stream stream) { 
            HostNameModel hostName = new HostNameModel();

            // Whitespace and line breaks around the name are dropped, so "gw01\n" reads as "gw01".
            // The reader is not disposed, so the stream is left for the caller's using block to
            // close.
            hostName.HostName = new StreamReader(stream).ReadToEnd().Trim();

            return hostName;
        }

        /// <summary>
        /// 設定を出力する
        /// </summary>
        /// <param name="configDir">設定用フォルダ</param>
        /// <param name="failedWriteConfigs">書き込みエラーのファイル名のリスト</param>
        public void WriteConfig(string configDir, List<string> failedWriteConfigs)
        {
            try {
                string configPath = Path.Combine(configDir, hostNameConfigName);
                this.WriteHostNameConfig(configPath);
            } catch (Exception e) {
                AppLog.Error(e.Message, e);
                failedWriteConfigs.Add(hostNameConfigName);
            }
        }

        /// <summary>
        /// hostname.confに設定する
        /// </summary>
        /// <param name="configPath">設定ファイルパス</param>
        public void WriteHostNameConfig(string configPath)
        {
            // FileMode.Create truncates an existing file, so the name replaces the old content
            // rather than overwriting only its first bytes.
            using (var stream = new FileStream(configPath, FileMode.Create, FileAccess.Write)) {
                this.WriteHostNameConfig(stream);
            }
        }

        /// <summary>
        /// hostname.confに設定する
        /// </summary>
        /// <param name="stream">設定ファイルストリーム</param>
        public void WriteHostNameConfig(Stream stream)
        {
            // Only Write is used, so the name is written without any trailing newline. The writer
            // is not disposed, so Flush must push the buffered text into the stream before the
            // caller closes it.
            StreamWriter sw = new StreamWriter(stream) {NewLine = "\n"};
            // A null HostName writes nothing, which leaves an empty file.
            sw.Write(this.HostName);
            sw.Flush();
        }
    }
}
