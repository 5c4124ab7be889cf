/*
 * Builds a Service Bus topic sender from ServiceBusOptions, using its connection and email topic
 * with the default retry policy; each Create call returns a separate client.
 */
using Microsoft.Azure.ServiceBus;
using Microsoft.Azure.ServiceBus.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace RenraRa.AllaBex.Common.Messaging
{
    public class TopicClientFactory : ITopicClientFactory
    {
        private ServiceBusOptions options;

        public TopicClientFactory(IOptions<ServiceBusOptions> options)
        {
            this.options = options.Value;
        }

        public ISenderClient Create()
        {
            return new TopicClient(options.Connection, options.EmailTopic, RetryPolicy.Default);
        }
    }
}
