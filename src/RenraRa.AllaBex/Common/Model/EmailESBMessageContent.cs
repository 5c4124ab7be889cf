/*
 * Defines an email message for Service Bus: EmailESBMessage adds a Content body, whose
 * EmailCommonItems hold the address, subject, body lines and HTML flag, to the routing metadata of
 * ESBMessage. ToAzureMessage serialises the body to JSON bytes and lets the supplied mapper copy
 * the message's own properties onto the Azure Message. A custom converter joins body lines with a
 * placeholder delimiter, and Content.GetBytes turns that delimiter into CRLF in the JSON text.
 */
using AutoMapper;
using Microsoft.Azure.ServiceBus;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;

namespace RenraRa.AllaBex.Common.Model
{
    public class EmailESBMessage : ESBMessage
    {
        public EmailESBMessage.Content Body { get; set; }

        /// <summary>
        /// time2Live is in hours, so 2 gives a two-hour TimeToLive; the sending service and email
        /// type travel in UserProperties, not in the JSON body.
        /// </summary>
        public EmailESBMessage(uint version, string service, string toAddress, string subject, string[] body, bool isHTML, int time2Live, Email.EmailType emailType)
        {
            Body = new Content(version, toAddress, subject, body, isHTML);
            UserProperties.Add("From", service);
            UserProperties.Add("EmailType", emailType);
            TimeToLive = TimeSpan.FromHours(time2Live);
        }

        /// <summary>
        /// Converts current property to Azure compatible format so the usual batching/asynchronous functions can be utilised
        /// </summary>
        /// <param name="mapper">Mapper</param>
        /// <returns></returns>
        public Message ToAzureMessage(Mapper mapper)
        {
            // Body is typed as Content, so this binds to Content's own GetBytes with the delimiter
            // replacement; the mapper's configuration decides which properties are copied.
            Message azureMessage = new Message(Body.GetBytes());

            mapper.Map(this, azureMessage);

            return azureMessage;
        }

        public override string ToString()
        {
            string userProperties = null;
            foreach (KeyValuePair<string, object> kvp in UserProperties) userProperties = $"{userProperties}key: '{kvp.Key}' value: '{kvp.Value?.ToString()}'\r\n";
            // An empty ToAddress or Subject, or zero body lines, prints as not set; a null value
            // in any of these throws here instead.
            return $"MessageId: {(MessageId.Equals(System.Guid.Empty) ? "not set" : MessageId.ToString())}\r\nCorrelationId: {(CorrelationId.HasValue && !CorrelationId.Equals(Guid.Empty) ? CorrelationId.ToString() : "not set")}\r\nLabel: {Label}\r\nVersion: {Body.Common.Version}\r\nToAddress: {(Body.Common.ToAddress.Equals(string.Empty) ? "not set" : Body.Common.ToAddress)}\r\nSubject: {(Body.Common.Subject.Equals(string.Empty) ? "not set" : Body.Common.Subject)}\r\nBody: {(Body.Common.MessageBody.Length.Equals(0) ? "not set" : string.Join("\r\n", Body.Common.MessageBody))}\r\nisHTML: {Body.Common.isHTML}\r\nComplete: {Body.Common.Complete}\r\nTest: {Body.Common.Test}\r\nUserProperties: {userProperties ?? "not set"}";
        }

        /// <summary>
        /// After Dispose, ToString and ToAzureMessage throw, because Body is null.
        /// </summary>
        public override void Dispose()
        {
            Body.Common = null;
            Body = null;
        }

        public class Content : ESBMessageContent
        {
            public Content(uint version, string toAddress, string subject, string[] body, bool isHTML)
            {
                this.Common = new EmailESBMessage.EmailCommonItems(version, toAddress, subject, body, isHTML);
            }

            public EmailESBMessage.EmailCommonItems Common { get; set; }

            /// <summary>
            /// Hides the base GetBytes with new, so a call through an ESBMessageContent reference
            /// uses the base version and keeps the delimiter. Example: lines Hi and Bye are written
            /// as Hi, delimiter, Bye, and sent as Hi CRLF Bye.
            /// </summary>
            internal new byte[] GetBytes() => Encoding.UTF8.GetBytes(JObject.FromObject(this).ToString().Replace("¬¬¬¬¬¬¬", "\r\n"));

            internal class EmailContentConverter : JsonConverter
            {
                public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
                {
                    if (value == null) return;

                    // ReadJson splits on either the delimiter or CRLF, so a line that itself
                    // contains CRLF comes back as several lines.
                    string delimitedString = string.Join("¬¬¬¬¬¬¬", ((string[])value));

                    writer.WriteValue(delimitedString);
                }

                public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
                {
                    return reader.Value?.ToString().Split(new string[] { "\r\n", "¬¬¬¬¬¬¬" }, StringSplitOptions.None);
                }

                public override bool CanConvert(Type objectType)
                {
                    // Accepts any string array type, though it is applied only through the
                    // attribute on MessageBody.
                    return (objectType.IsArray && typeof(string).IsAssignableFrom(objectType.GetElementType()));
                }
            }
        }

        public class EmailCommonItems : CommonItems
        {
            /// <summary>
            /// Passes test and complete as false, so every new email starts as a non-test,
            /// incomplete message.
            /// </summary>
            internal EmailCommonItems(uint version, string toAddress, string subject, string[] body, bool isHTML) : base(version, false, false)
            {
                this.ToAddress = toAddress;
                this.Subject = subject;
                this.MessageBody = body;
                this.isHTML = isHTML;
            }

            public string ToAddress { get; set; }

            public string Subject { get; set; }

            [JsonConverter(typeof(EmailESBMessage.Content.EmailContentConverter))]
            public string[] MessageBody { get; set; }

            public bool isHTML { get; set; }
        }
    }
}
