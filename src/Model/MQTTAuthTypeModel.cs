/*
 * Lists the two MQTT authentication modes and wraps one in MQTTAuthType. MQTTAuthType.Name is
 * recomputed from Value by GetDisplayName on every read and is never stored.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace ConfigEditor.Model
{
    public enum MQTTAuthTypes
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "証明書認証")]
        Certs,
        [System.ComponentModel.DataAnnotations.Display(Name = "パスワード認証")]
        Passwd,
    }

    public class MQTTAuthType
    {
        public MQTTAuthTypes Value { get; set; }
        public string Name { get => Value.GetDisplayName(); }
    }
}
