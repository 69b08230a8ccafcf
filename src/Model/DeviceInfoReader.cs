using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace ConfigEditor.Model
{
    /// <summary>
    /// Reads the device's identity from its drive: version.txt holds "&lt;DeviceTypes member name&gt;
    /// &lt;version&gt;", and a GatewayV2 also has gateway_id.txt.
    /// </summary>
    public static class DeviceInfoReader
    {
        private const string VERSION_FILE = "version.txt";
        private const string GATEWAY_ID_FILE = "gateway_id.txt";

        /// <summary>機器種別とバージョンを取得する</summary>
        /// <param name="drive">ドライブ</param>
        /// <param name="cts">キャンセル</param>
        /// <returns>機器種別とバージョン</returns>
        public static (DeviceTypes, string) GetDeviceTypesAndVersion(string drive, CancellationTokenSource cts)
        {
            var words = File.ReadAllText(Path.Combine(drive, VERSION_FILE)).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2 || !Enum.GetNames(typeof(DeviceTypes)).Contains(words[0]) || words[0] == nameof(DeviceTypes.Unknown))
            {
                throw new ApplicationException($"{VERSION_FILE}の内容が不正です。");
            }
            return ((DeviceTypes)Enum.Parse(typeof(DeviceTypes), words[0]), words[1]);
        }

        /// <summary>ゲートウェイIDを取得する</summary>
        /// <param name="drive">ドライブ</param>
        /// <param name="cts">キャンセル</param>
        /// <returns>ゲートウェイID</returns>
        public static string GetGatewayID(string drive, CancellationTokenSource cts)
        {
            return File.ReadAllText(Path.Combine(drive, GATEWAY_ID_FILE)).Trim();
        }
    }
}
