namespace RenraRa.AllaBex.Common.Messaging
{
    public class ServiceBusOptions
    {
        /// <summary>
        /// Namespace with connection string
        /// </summary>
        public string Connection { get; set; }

        /// <summary>
        /// Topic destination for email service
        /// </summary>
        public string EmailTopic { get; set; }

        /// <summary>
        /// MessageMaxTime is the longest a message can wait on the service bus before attempting to send via Azure functions
        /// </summary>
        public int MessageMaxTime { get; set; }

        /// <summary>
        /// These defaults are set before binding, so configured values replace them. Connection has
        /// no default and stays null.
        /// </summary>
        public ServiceBusOptions()
        {
            this.MessageMaxTime = 60;
            this.EmailTopic = "background-task-emailservice";
        }
    }
}
