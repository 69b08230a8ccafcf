// Stand-in for Microsoft.Toolkit.Mvvm's ObservableObject: hands on to CommunityToolkit.Mvvm's class of the same name.
namespace Microsoft.Toolkit.Mvvm.ComponentModel
{
    public class ObservableObject : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
    }
}
