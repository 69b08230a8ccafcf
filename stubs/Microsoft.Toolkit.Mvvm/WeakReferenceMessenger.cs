// Stand-in for Microsoft.Toolkit.Mvvm's WeakReferenceMessenger: hands on to CommunityToolkit.Mvvm's class of the same name.
using System;
using CommunityToolkit.Mvvm.Messaging;

namespace Microsoft.Toolkit.Mvvm.Messaging
{
    /// <summary>
    /// Every instance forwards to the one CommunityToolkit default messenger, so instances share
    /// registrations, unlike the library class.
    /// </summary>
    public sealed class WeakReferenceMessenger
    {
        public static WeakReferenceMessenger Default { get; } = new WeakReferenceMessenger();

        public TMessage Send<TMessage>(TMessage message) where TMessage : class
            => CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(message);

        public void Register<TMessage>(object recipient, Action<TMessage> handler) where TMessage : class
            => CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Register<TMessage>(recipient, (_, message) => handler(message));
    }
}
