/*
 * Maps a display name back to its DeviceTypes member.
 */
using System;
using System.Linq;

namespace ConfigEditor.Model
{
    /// <summary>機器種別の名前の変換</summary>
    public static class Device
    {
        /// <summary>機器種別名(表示名)から機器種別を返す</summary>
        /// <param name="name">機器種別名</param>
        /// <returns>機器種別、該当しない場合はUnknown</returns>
        public static DeviceTypes NameToDeviceTypes(string name)
        {
            // Each member's Display name is compared in declaration order; a name that matches
            // none yields Unknown.
            return Enum.GetValues(typeof(DeviceTypes)).Cast<DeviceTypes>()
                .FirstOrDefault(x => x.GetDisplayName() == name, DeviceTypes.Unknown);
        }
    }
}
