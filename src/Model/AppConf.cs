namespace ConfigEditor.Model
{
    /// <summary>アプリ設定(AppConf.json)</summary>
    public class AppConf
    {
        /// <summary>バックアップ先保存フォルダー</summary>
        public string ConfigBackupDir { get; set; } = AppPath.CommonAppDataPath;

        /// <summary>システムモードにパスワードが必要か</summary>
        public bool RequirePasswd { get; set; } = true;
    }
}
