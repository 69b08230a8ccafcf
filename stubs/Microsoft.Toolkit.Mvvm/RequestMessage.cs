// Stand-in for Microsoft.Toolkit.Mvvm's RequestMessage<T>: hands on to CommunityToolkit.Mvvm's class of the same name.
namespace Microsoft.Toolkit.Mvvm.Messaging.Messages
{
    public class RequestMessage<T> : CommunityToolkit.Mvvm.Messaging.Messages.RequestMessage<T>
    {
    }
}
