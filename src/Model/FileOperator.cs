/*
 * Static file helpers for copying a folder tree, making a fresh temp folder and deleting a list of
 * files.
 */
using System.Collections.Generic;
using System.IO;

namespace ConfigEditor.Model
{
    /// <summary>ファイル操作</summary>
    public static class FileOperator
    {
        /// <summary>
        /// Copies the folder src with all it holds into dst, as dst/&lt;name of src&gt;.
        /// </summary>
        public static void CopyDirectory(string src, string dst)
        {
            // Copying folder conf into backup creates backup/conf.
            var target = Path.Combine(dst, new DirectoryInfo(src).Name);
            Directory.CreateDirectory(target);
            // Files of the same name are overwritten; files already in the target that src lacks
            // are left.
            Directory.GetFiles(src).ForEach(file => File.Copy(file, Path.Combine(target, Path.GetFileName(file)), overwrite: true));
            // Passing target as the new destination nests each subfolder, so src/sub lands in
            // target/sub.
            Directory.GetDirectories(src).ForEach(dir => CopyDirectory(dir, target));
        }

        /// <summary>一時フォルダに空のフォルダを作成する</summary>
        /// <returns>作成したフォルダのパス</returns>
        public static string CreateUniqueTempDirectory()
        {
            // Creates a new, uniquely named folder under the user's temp path.
            return Directory.CreateTempSubdirectory().FullName;
        }

        /// <summary>ファイルを削除する</summary>
        public static void RemoveFiles(IEnumerable<string> paths)
        {
            paths.ForEach(File.Delete);
        }
    }
}
