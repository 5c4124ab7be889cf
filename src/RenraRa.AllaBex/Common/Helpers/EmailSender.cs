/*
 * Publishes an EmailRequest as a JSON message to the Service Bus topic named by the
 * ServiceBus:Connection and ServiceBus:EmailTopic configuration keys. The constructor opens a
 * topic client and reads the message lifetime in minutes. Each SendEmail call serialises the
 * request, reopens the client if it is missing or closing, and sends it. It then always closes and
 * discards the client, so each send runs on a fresh connection.
 */
using RenraRa.AllaBex.Common.Email;
using Microsoft.Azure.ServiceBus;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.Common.Helpers
{
    [Obsolete("Please use EmailQueue instead of email sender")]
    public class EmailSender
    {
        private ITopicClient topicClient;
        private IConfiguration Config { get; set; }
        private int MessageMaxTime;

        public EmailSender(IConfiguration config, DateTime earliest)
        {
            Config = config;
            InitialiseTopicConnection();
            // A missing, unparsable or zero ServiceBus:MessageMaxTime leaves the field at 0, which
            // falls back to 60 minutes; a configured value of 15 gives a 15-minute time to live.
            int.TryParse(Config["ServiceBus:MessageMaxTime"], out MessageMaxTime);
            if (MessageMaxTime == 0) MessageMaxTime = 60;
        }

        private bool ServiceBusClientStatus
        {
            get
            {
                if (topicClient != null)
                    if (!topicClient.IsClosedOrClosing)
                        return true;

                return false;
            }
        }

        private void InitialiseTopicConnection()
        {
            topicClient = new TopicClient(Config["ServiceBus:Connection"], Config["ServiceBus:EmailTopic"], RetryPolicy.Default);
        }

        public async Task<bool> SendEmail(EmailRequest emailRequest)
        {
            try
            {
                var messageData = JObject.FromObject(emailRequest).ToString();
                var message = new Message()
                {
                    ContentType = "application/json",
                    Body = System.Text.Encoding.UTF8.GetBytes(messageData),
                };

                message.Label = "Email";
                message.TimeToLive = TimeSpan.FromMinutes(this.MessageMaxTime);

                // After the first send, the finally block has nulled the client, so this check
                // reconnects on every later call.
                if (!ServiceBusClientStatus)
                {
                    InitialiseTopicConnection();
                }

                await topicClient.SendAsync(message);

                return true;
            }
            catch
            {
                // Serialisation and send failures are reported as false instead of being thrown.
                return false;
            }
            finally
            {
                await topicClient.CloseAsync();
                topicClient = null;
            }
        }
    }
}
