namespace ConfigEditor.Model
{
    /// <summary>
    /// Pairs a device type value with its display name, like MQTTAuthType; Unknown until a device
    /// is read.
    /// </summary>
    public class DeviceType
    {
        public DeviceTypes Value { get; set; } = DeviceTypes.Unknown;

        public string Name => Value.GetDisplayName();
    }
}
