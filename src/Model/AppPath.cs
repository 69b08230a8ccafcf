/*
 * Builds the application's file locations from the executable's base directory and from a
 * per-machine common application data folder. Every property recomputes its path on each read; the
 * common data path is the CommonApplicationData special folder followed by the assembly's Company
 * and Product attribute values, and the Config folder with its AppConf files sits beneath it.
 */
using System;
using System.IO;
using System.Reflection;

namespace ConfigEditor.Model
{
    /// <summary>ファイルパスモデル</summary>
    public class AppPath
    {
        /// <summary>実行した場所</summary>
        public static string BaseDir => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>リソースファイルフォルダパス(各modelDataの雛型やデフォルトのスクリプトファイル)</summary>
        public static string ResourcesDir => Path.Combine(BaseDir, "Resources");

        /// <summary>共通アプリケーションデータフォルダパス(端末に共通して置かれるファイル)</summary>
        public static string CommonAppDataPath => GetFileSystemPath(Environment.SpecialFolder.CommonApplicationData);

        /// <summary>設定ファイルのフォルダのパス</summary>
        public static string ConfigDir => Path.Combine(CommonAppDataPath, "Config");

        /// <summary>再設定物理コード(AppConf.json)のパス</summary>
        public static string AppConfPath => Path.Combine(ConfigDir, "AppConf.json");

        /// <summary>再設定物理コードの圧縮ファイルのパス</summary>
        public static string AppConfZipFile => Path.Combine(ConfigDir, "AppConf.zip");

        /// <summary>再設定物理コードの非圧縮ファイルのパス</summary>
        public static string AppConfNonCompFile => Path.Combine(ConfigDir, "NonCompressed");

        /// <summary>共通して使うデータフォルダのパスを返す</summary>
        /// <returns>共通して使うデータフォルダのパス</returns>
        private static string GetFileSystemPath(Environment.SpecialFolder folder)
        {
            // Segments are joined with literal backslashes rather than Path.Combine, giving a
            // Windows-style path of the form special folder, then Company, then Product.
            return $@"{Environment.GetFolderPath(folder)}\{GetAssemblyCompanyAttrib().Company}\{GetAssemblyProductAttrib().Product}";
        }

        /// <summary>企業情報のアセンブリ属性を取得する</summary>
        /// <returns>企業情報のアセンブリ属性</returns>
        private static AssemblyCompanyAttribute GetAssemblyCompanyAttrib()
        {
            // GetExecutingAssembly is the assembly that contains this class, so company and
            // product come from this application's own assembly attributes.
            return (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute));
        }

        /// <summary>製品情報のアセンブリ属性を取得する</summary>
        /// <returns>製品情報のアセンブリ属性</returns>
        private static AssemblyProductAttribute GetAssemblyProductAttrib()
        {
            return (AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute));
        }
    }
}
