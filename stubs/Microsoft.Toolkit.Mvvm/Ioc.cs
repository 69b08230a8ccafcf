// Stand-in for Microsoft.Toolkit.Mvvm's Ioc: hands on to CommunityToolkit.Mvvm's class of the same name.
namespace Microsoft.Toolkit.Mvvm.DependencyInjection
{
    public static class Ioc
    {
        public static CommunityToolkit.Mvvm.DependencyInjection.Ioc Default => CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default;
    }
}
