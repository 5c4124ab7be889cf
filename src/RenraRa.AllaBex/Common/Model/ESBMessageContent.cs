using Newtonsoft.Json.Linq;
using System.Text;

namespace RenraRa.AllaBex.Common.Model
{
    /// <summary>
    /// Base for message bodies. Derived instances are serialised through Json.NET, so their public
    /// properties decide the JSON that is sent.
    /// </summary>
    public abstract class ESBMessageContent
    {
        /// <summary>
        /// Encodes the indented JSON text as UTF-8. This is the exact byte form ToAzureMessage puts
        /// on the bus.
        /// </summary>
        protected internal byte[] GetBytes()
        {
            // returns the content object passed to the send service as a JSON byte packet for the service bus.
            return Encoding.UTF8.GetBytes(JObject.FromObject(this).ToString());
        }
    }

    public class CommonItems
    {
        // CommonItems constructor to ensure that all message types have correct common items
        protected internal CommonItems(uint version, bool test, bool complete)
        {
            Version = version;
            Test = test;
            Complete = complete;
        }

        // the version allows services to deal with legacy message bodies if sent over the bus
        public uint Version { get; set; }

        // boolean completion flag - may be required if email requires to completed at the exchange before further action can take place
        public bool Complete { get; set; }

        // boolean test flag to set email to test inbox rather than live - required for all services
        public bool Test { get; set; }
    }
}
