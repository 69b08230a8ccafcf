/*
 * Holds observable models for picking a network interface kind. NetworkInterface carries the
 * chosen type and a selection flag that raise change notifications. NetworkInterfaceType pairs an
 * enum value with its display name.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;
using System;

namespace ConfigEditor.Model
{
    public class NetworkInterface : ObservableObject
    {
        private NetworkInterfaceTypes _interfaceType;
        private bool _isSelected;

        public NetworkInterfaceTypes InterfaceType
        {
            get => _interfaceType;
            set => SetProperty(ref _interfaceType, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }

    public class NetworkInterfaceType
    {
        public NetworkInterfaceTypes Value { get; set; }
        public String Name
        {
            // Computed on each read from the enum value, so it changes whenever Value is set.
            get => Value.GetDisplayName();
        }
    }
}
