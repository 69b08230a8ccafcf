/*
 * Input checks for the editor that return null when the text is valid and the ERROR string
 * otherwise. The numeric checks accept exactly what the matching TryParse accepts, so null, empty
 * or out-of-range text fails. The pattern checks treat null as an empty string.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace ConfigEditor.Model
{
    public class Validations
    {
        public const string ERROR = "error";
        public static string IntValidation(string x) {
            return int.TryParse(x, out int _) ? null : ERROR;
        }
        public static string UIntValidation(string x)
        {
            return uint.TryParse(x, out uint _) ? null : ERROR;
        }
        public static string UShortValidation(string x) {
            return ushort.TryParse(x, out ushort _) ? null : ERROR;
        }
        public static string ByteValidation(string x) {
            return byte.TryParse(x, out byte _) ? null : ERROR;
        }
        public static string FloatValidation(string x)
        {
            return float.TryParse(x, out float _) ? null : ERROR;
        }

        /// <summary>
        /// Succeeds only when the input is empty.
        /// </summary>
        public static string StringEmptyValidation(string x) {
            return !string.IsNullOrEmpty(x) ? ERROR : null;
        }

        public static string StringNotEmptyValidation(string x) {
            return string.IsNullOrEmpty(x) ? ERROR : null;
        }

        public static string IPAddrValidation(string x) {
            return Regex.IsMatch(x ?? "", @"^((25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\.){3}(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])$") ? null : ERROR;
        }
        public static string SubNetMaskValidation(string x) {
            // Accepts a prefix length from 0 to 32. Negative text fails because it cannot parse as
            // uint.
            return uint.TryParse(x, out uint prefixLength) ? (prefixLength <= 32) ? null : ERROR : ERROR;
        }
        /// <summary>
        /// ホスト名の検証
        /// </summary>
        /// <param name="x">ホスト名</param>
        /// <returns>エラーの場合はERROR、そうでない場合はnull</returns>
        public static string HostNameValidation(string x) {
            if (string.IsNullOrEmpty(x) || x.Length > 253) { return ERROR; }
            //ホスト名は以下の文字が使用できる。
            //英数字(a-z, A-Z, 0-9)
            //ダッシュ(-)
            //ドット(.)

            if (!Regex.IsMatch(x, @"^([A-Za-z0-9]|-|\.)+$")) { return ERROR; }

            // Splitting on '.' catches empty labels, so "a..b", ".a" and a trailing dot as in
            // "host." all fail.
            string[] labels = x.Split('.');
            foreach (var label in labels) {
                if (string.IsNullOrEmpty(label) || label.Length > 63) { return ERROR; }
                //以下の制約がある。
                //ホスト名の先頭および末尾に「-」が使用できない

                if (label.StartsWith("-") || label.EndsWith("-")) { return ERROR; }
            }

            return null;
        }
        public static string SensorIDValidation(string x) {
            // Needs eight pairs of uppercase hex digits joined by colons. Lowercase digits fail
            // because the match is case-sensitive.
            return Regex.IsMatch(x ?? "", @"^([0-9A-F]{2}:){7}[0-9A-F]{2}$") ? null : ERROR;
        }
        public static string GatewayIDValidation(string x) {
            // Same form as the sensor ID but with six pairs, as in "00:1A:2B:3C:4D:5E".
            return Regex.IsMatch(x ?? "", @"^([0-9A-F]{2}:){5}[0-9A-F]{2}$") ? null : ERROR;
        }

        public static string ExistFileValidation(string x, string extension = null) {
            if (!File.Exists(x)) { return ERROR; }
            // extension is placed into the regex unescaped, so "csv" requires the path to end in
            // ".csv", and the match is case-sensitive.
            return extension != null ? Regex.IsMatch(x, @"\." + extension + "$") ? null : ERROR : null;
        }

        public static string ExistFolderValidation(string x) {
            return !Directory.Exists(x) ? ERROR : null;
        }
    }
}
