/*
 * Signature algorithm registered as "hmac-sha256": an HMAC-SHA256 over the data, keyed by the
 * credential bytes, giving 32 bytes.
 */
using System.Security.Cryptography;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Security
{
    public class HmacSha256SignatureAlgorithm : ISignatureAlgorithm
    {
        public string Name => "hmac-sha256";

        public byte[] ComputeSignature(byte[] data, byte[] signingKey)
        {
            using (var hmac = new HMACSHA256(signingKey))
            {
                return hmac.ComputeHash(data);
            }
        }
    }
}
