/*
 * Network link kinds with display names; Unknown carries an empty display name, like
 * DeviceTypes.Unknown.
 */
namespace ConfigEditor.Model
{
    public enum NetworkInterfaceTypes
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "有線LAN")]
        Eth,
        [System.ComponentModel.DataAnnotations.Display(Name = "無線LAN")]
        Wlan,
        [System.ComponentModel.DataAnnotations.Display(Name = "LTE")]
        LTE,
        [System.ComponentModel.DataAnnotations.Display(Name = "")]
        Unknown,
    }
}
