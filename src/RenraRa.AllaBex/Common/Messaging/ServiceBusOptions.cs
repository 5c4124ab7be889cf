/*
 * Messaging settings holding a connection, an email topic name and MessageMaxTime; the constructor
 * presets the topic name and a MessageMaxTime of 60.
 */
namespace RenraRa.AllaBex.Common.Messaging
{
    public class ServiceBusOptions
    {
        public string Connection { get; set; }
        public string EmailTopic { get; set; }
        public int MessageMaxTime { get; set; }

        public ServiceBusOptions()
        {
            this.MessageMaxTime = 60;
            this.EmailTopic = "background-task-emailservice";
        }
    }
}
