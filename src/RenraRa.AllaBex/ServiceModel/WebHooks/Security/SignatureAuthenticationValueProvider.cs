/*
 * Produces the outgoing Signature Authorization value. It makes sure Date and Host are set, finds
 * the credential for the request URI and signs (request-target), Host and Date with it. When no
 * credential exists it returns null, so the injector moves on to the next provider.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using RenraRa.AllaBex.ServiceModel.Http;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Security
{
    public class SignatureAuthenticationValueProvider : IAuthenticationValueProvider
    {
        public SignatureAuthenticationValueProvider(ICredentialStore credentialStore, IRequestSigner signer)
        {
            // The list order is the signing order, and it is sent in the value so the receiver
            // rebuilds the same string.
            SigningHeaders = new List<string> { "(request-target)", "Host", "Date" };
            CredentialStore = credentialStore;
            Signer = signer;
        }

        public IList<string> SigningHeaders { get; set; }

        public ICredentialStore CredentialStore { get; }

        public IRequestSigner Signer { get; }

        public async Task<string> GetAuthenticationValue(HttpRequestMessage request)
        {
            // Date and Host are filled in first because the signer throws for any listed header
            // missing from the request.
            if (!request.Headers.Date.HasValue)
            {
                request.Headers.Date = DateTimeOffset.UtcNow;
            }

            if (string.IsNullOrEmpty(request.Headers.Host))
            {
                request.Headers.Host = request.RequestUri.Host;
            }

            var credential = await CredentialStore.GetCredentialAsync(request.RequestUri);
            if (credential == null)
            {
                return null;
            }

            var signature = await Signer.ComputeSignatureAsync(new WrappedHttpRequestMessage(request), SigningHeaders, credential);
            // The Kind becomes the algorithm field, and the value converts implicitly to its
            // string form.
            return new SignatureAuthenticationHeaderValue(credential.Id, credential.Kind, SigningHeaders, signature);
        }
    }
}
