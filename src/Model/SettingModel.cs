/*
 * Holds the backup folder setting while it is being edited. Setup loads it from AppConfManager,
 * SelectConfigBackupDir lets the user change it through a folder dialog the caller injects, and
 * Save writes it back and persists it.
 */
using System;
using ConfigEditor.ViewModel;
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace ConfigEditor.Model
{
    public class SettingModel : ObservableObject
    {
        /// <summary>
        /// フォルダブラウザーダイアログ
        /// </summary>
        public Func<string, string, string> ShowFolderBrowserDialog { get; set; }

        private string _configBackupDir;

        public string ConfigBackupDir
        {
            get { return this._configBackupDir; }
            set { this.SetProperty(ref this._configBackupDir, value); }
        }
        /// <summary>
        /// ConfigBackupDirを選択する
        /// </summary>
        public void SelectConfigBackupDir() {
            // The delegate gets a prompt and the current folder and returns the chosen path. If no
            // delegate is set, the result is null.
            var folder = this.ShowFolderBrowserDialog?.Invoke("バックアップ先保存フォルダーを選択してください。", this.ConfigBackupDir);
            // An empty or null result, such as a cancelled dialog, keeps the current folder.
            if (string.IsNullOrEmpty(folder)) { return; }
            this.ConfigBackupDir = folder;
        }

        public void Save() {
            AppConfManager.Instance.Conf.ConfigBackupDir = this.ConfigBackupDir;
            AppConfManager.Instance.Save();
        }

        public void Setup()
        {
            this.ConfigBackupDir = AppConfManager.Instance.Conf.ConfigBackupDir;
        }
    }
}
