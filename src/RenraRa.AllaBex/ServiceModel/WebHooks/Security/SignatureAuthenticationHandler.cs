/*
 * Signature scheme: parses the Authorization value, loads the credential named by keyId,
 * recomputes the signature over the headers the client listed and compares the two in fixed time.
 * Every rejection throws, so the base reports a failure rather than no result. On success the
 * identity is named after the credential Id.
 */
using System.Linq;
using System.Security.Authentication;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using RenraRa.AllaBex.ServiceModel.Http;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Security
{
    public class SignatureAuthenticationHandler : AuthenticationHandler
    {
        private readonly IRequestSigner signer;

        public SignatureAuthenticationHandler(IRequestSigner signer, ICredentialStore credentialStore)
            : base(credentialStore)
        {
            this.signer = signer;
        }

        protected override async Task<System.Security.Principal.IIdentity> AuthenticateAsync(string authorization)
        {
            if (!SignatureAuthenticationHeaderValue.TryParse(authorization, out SignatureAuthenticationHeaderValue value))
            {
                throw new AuthenticationException("Unauthorized");
            }

            var credential = await CredentialStore.GetCredentialAsync(value.KeyId);
            if (credential == null)
            {
                throw new AuthenticationException("Invalid key.");
            }

            // The algorithm field in the value is not used; the stored credential's Kind picks the
            // algorithm. A value without a headers list makes the signer throw, which is also a
            // failure.
            var signature = await signer.ComputeSignatureAsync(new WrappedHttpRequest(Request), value.Headers, credential);
            if (value.Signature == null || !CryptographicOperations.FixedTimeEquals(signature, value.Signature))
            {
                throw new AuthenticationException("Signature is invalid.");
            }

            return new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, credential.Id) }, Scheme.Name);
        }
    }
}
