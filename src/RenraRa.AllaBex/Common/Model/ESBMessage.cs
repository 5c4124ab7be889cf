using AutoMapper;
using Microsoft.Azure.ServiceBus;
using System;
using System.Collections;
using System.Collections.Generic;

namespace RenraRa.AllaBex.Common.Model
{
    /// <summary>
    /// Base for messages sent on Azure Service Bus. Derived types must supply Dispose, and
    /// enumerating an instance always throws.
    /// </summary>
    public abstract class ESBMessage : IEnumerable, IDisposable
    {
        private readonly Mapper Mapper;

        /// <summary>
        /// Constructs an Azure Service bus message from the given request
        /// </summary>
        protected ESBMessage()
        {
            // Each instance gets its own MessageId at construction, and the JSON content type
            // cannot be changed afterwards.
            MessageId = Guid.NewGuid();
            ContentType = "application/json";
            UserProperties = new Dictionary<string, object>();

            // Copies the header properties onto the Service Bus Message. Body is ignored because
            // ToAzureMessage sets it through the Message constructor, and mapping it would replace
            // those bytes. This configuration is built again for every instance.
            var configuration = new MapperConfiguration(cfg => cfg.CreateMap(typeof(ESBMessage), typeof(Message)).ForMember("Body", options => options.Ignore()));
            Mapper = (Mapper)configuration.CreateMapper();
        }

        /// <summary>
        /// Exposes a UserProperty accessor to allow developers to set custom properties on the service bus messages
        /// </summary>
        public IDictionary<string, object> UserProperties { get; private set; }

        /// <summary>
        /// MessageId allows the developer to track individual messages across the sending and receiving services
        /// </summary>
        public Guid MessageId { get; private set; }

        /// <summary>
        /// CorrelationId is used in pair with the MessageId to describe a Request/Response pair.
        /// This is a more lightweight method than manually adding the MessageId and CorrelationId to the message body.
        /// </summary>
        public Guid? CorrelationId { get; set; }

        /// <summary>
        /// The label is used to allow messages to be differentiated from another on the message queue
        /// This allows us to override the label for any subscriptions that we have already created for these message types
        /// </summary>
        public String Label { get; set; }

        /// <summary>
        /// The ContentType describes the payload type that will be passed on the bus
        /// </summary>
        public string ContentType { get; private set; }

        /// <summary>
        /// The Time To Live applied the duration to the message after which it will be automatically dropped on the bus
        /// </summary>
        public TimeSpan TimeToLive { get; set; }

        /// <summary>
        /// Converts current property to Azure compatible format so the usual batching/asynchronous functions can be utilised
        /// </summary>
        /// <param name="body">EmailESBMessageContent</param>
        /// <returns></returns>
        public Message ToAzureMessage(ESBMessageContent body)
        {
            // The body is set first from the content's JSON bytes. Mapping then fills only the
            // header properties of the same message.
            var message = new Message(body.GetBytes());

            Mapper.Map(this, message);

            return message;
        }

        /// <summary>
        /// Converts current property to Azure compatible format so the usual batching/asynchronous functions can be utilised
        /// </summary>
        /// <param name="body">EmailESBMessageContent, Mapper</param>
        /// <returns></returns>
        public Message ToAzureMessage(ESBMessageContent body, Mapper mapper)
        {
            // Same as above, but with a caller-supplied mapper. That mapper needs an
            // ESBMessage-to-Message map that ignores Body, or the bytes set here may be
            // overwritten.
            var message = new Message(body.GetBytes());

            mapper.Map(this, message);

            return message;
        }

        /// <summary>
        /// Multi-line text for logging, with lines separated by "\n\r". An empty MessageId, or a
        /// null or empty CorrelationId, prints "not set". So does a message with no user
        /// properties.
        /// </summary>
        protected internal string ToString(CommonItems common)
        {
            string userProperties = null;
            // Stays null when the dictionary is empty, which produces "not set" below. Example:
            // key "a" with value 1 adds "key: 'a' value: '1'" followed by "\n\r".
            foreach (KeyValuePair<string, object> kvp in UserProperties) userProperties = $"{userProperties}key: '{kvp.Key}' value: '{kvp.Value?.ToString()}'\n\r";

            string correlationId;
            if (CorrelationId.HasValue && !CorrelationId.Equals(Guid.Empty)) correlationId = CorrelationId.ToString();
            else correlationId = "not set";

            return $"MessageId:      {(MessageId.Equals(System.Guid.Empty) ? "not set" : MessageId.ToString())}\n\rCorrelationId:  {correlationId}\n\rLabel:          {Label}\n\rVersion:        {common.Version}\n\rComplete:       {common.Complete}\n\rTest:           {common.Test}\n\rUserProperties: {userProperties ?? "not set"}";
        }

        #region IEnumerable

        public IEnumerator GetEnumerator()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IDisposable

        public abstract void Dispose();

        #endregion
    }
}
