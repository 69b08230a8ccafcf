/*
 * Device kinds the editor recognises, each with a display name. Unknown has an empty name and
 * marks a failed match, which MainModel.Restore checks for.
 */
namespace ConfigEditor.Model
{
    public enum DeviceTypes
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "ゲートウェイ")]
        Gateway,
        [System.ComponentModel.DataAnnotations.Display(Name = "プロトコル変換機")]
        Pconv,
        [System.ComponentModel.DataAnnotations.Display(Name = "ゲートウェイV2")]
        GatewayV2,
        [System.ComponentModel.DataAnnotations.Display(Name = "")]
        Unknown,
    }
}
