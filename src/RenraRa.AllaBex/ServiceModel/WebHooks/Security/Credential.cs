/*
 * Holds one credential: Id keys it, Kind names its type or signing algorithm, and Data holds its
 * secret bytes.
 */
namespace RenraRa.AllaBex.ServiceModel.WebHooks.Security
{
    public class Credential
    {
        public Credential() { }

        public Credential(string id, string kind, byte[] data)
        {
            Id = id;
            Kind = kind;
            Data = data;
        }

        public string Id { get; internal set; }

        public string Kind { get; internal set; }

        public byte[] Data { get; internal set; }
    }
}
