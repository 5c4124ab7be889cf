/*
 * Declares a factory that produces Service Bus sender clients for publishing messages.
 */
using Microsoft.Azure.ServiceBus.Core;

namespace RenraRa.AllaBex.Common.Messaging
{
    public interface ITopicClientFactory
    {
        ISenderClient Create();
    }
}
