using System;

namespace ConfigEditor
{
    class AppConst
    {
        /// <summary>
        /// Yields "ConfigEditor", the namespace name, not the display title.
        /// </summary>
        public static string AppName => nameof(ConfigEditor);
        public static string DisplayAppName => "シグナルック - 設定編集ツール";

        public static string Version
        {
            get {
                var systemVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                return $"{systemVersion.Major}.{systemVersion.Minor}.{systemVersion.Build}";
            }
        }

        public static string AppConfPasswd => "<APP_CONF_PASSWORD>";
    }
}
