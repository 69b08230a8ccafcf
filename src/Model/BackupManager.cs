/*
 * Copies a source folder into a new timestamped folder under Backups in the destination, grouped
 * by the device type's display name.
 */
using System;
using System.IO;

namespace ConfigEditor.Model
{
    /// <summary>バックアップ作成クラス</summary>
    public static class BackupManager
    {
        /// <summary>バックアップフォルダ名</summary>
        public static readonly string backupsFolder = "Backups";

        /// <summary>
        /// バックアップを作成する
        /// </summary>
        /// <param name="backupSrc">バックアップ元</param>
        /// <param name="backupDst">バックアップ先</param>
        /// <param name="deviceTypes">バックアップの種類</param>
        public static void Backup(string backupSrc, string backupDst, DeviceTypes deviceTypes)
        {
            // The timestamp has second precision, so two backups of one type started within the
            // same second target the same folder.
            string dstPath = Path.Combine(backupDst, backupsFolder, deviceTypes.GetDisplayName(), DateTime.Now.ToString("yyyyMMddHHmmss"));
            // CreateDirectory also creates missing parents, including Backups itself, and does
            // nothing if the folder already exists.
            Directory.CreateDirectory(dstPath);

            FileOperator.CopyDirectory(backupSrc, dstPath);
        }

        /// <summary>バックアップフォルダを作成する</summary>
        public static void MakeBackupsDir(string backupDst)
        {
            Directory.CreateDirectory(Path.Combine(backupDst, backupsFolder));
        }
    }
}
