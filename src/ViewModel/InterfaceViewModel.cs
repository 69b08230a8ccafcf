/*
 * Wraps a NetworkInterface for binding. InterfaceType follows the model one way, while IsSelected
 * is kept in sync in both directions.
 */
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using ConfigEditor.Model;
using Microsoft.Toolkit.Mvvm.ComponentModel;
namespace ConfigEditor.ViewModel
{
    // NetworkInterfaceにInterfaceTypeの変更通知プロパティを付けたクラス
    public class InterfaceViewModel : ObservableObject
    {
        public InterfaceViewModel(NetworkInterface model)
        {
            Model = model;
            // This is one-way: changes on the model reach the view, but setting this property does
            // not write back to the model.
            InterfaceType = model.ObserveProperty(x => x.InterfaceType)
                .ToReactiveProperty();
            // This is two-way, so a selection made in the view updates model.IsSelected and the
            // reverse.
            IsSelected = model.ToReactivePropertyAsSynchronized(m => m.IsSelected);
        }
        public NetworkInterface Model { get; }
        public ReactiveProperty<NetworkInterfaceTypes> InterfaceType { get; private set; }
        public ReactiveProperty<bool> IsSelected { get; private set; }
    }
}
