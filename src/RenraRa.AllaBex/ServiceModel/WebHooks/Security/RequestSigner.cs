/*
 * Builds a signing string from chosen request parts followed by the body, then signs it with the
 * algorithm named by the credential's Kind, keyed by its Data. Outgoing requests and incoming
 * checks both use it, so both sides must list the same headers in the same order to get the same
 * signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using RenraRa.AllaBex.ServiceModel.Http;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Security
{
    public class RequestSigner : IRequestSigner
    {
        public RequestSigner(IEnumerable<ISignatureAlgorithm> algorithms)
        {
            // ToDictionary throws if two algorithms share a Name, and lookups by Kind are
            // case-sensitive.
            Algorithms = algorithms.ToDictionary(a => a.Name, a => a);
        }

        public IDictionary<string, ISignatureAlgorithm> Algorithms { get; }

        public async Task<byte[]> ComputeSignatureAsync(IWrappedHttpRequest request, IEnumerable<string> headersToSign, Credential credential)
        {
            ISignatureAlgorithm algo;
            // A Kind with no registered algorithm throws NotSupportedException.
            if (!Algorithms.TryGetValue(credential.Kind, out algo))
            {
                throw new NotSupportedException("'" + credential.Kind + "' is not a supported signing algorithm.");
            }

            var stringToSign = await BuildSigningStringAsync(request, headersToSign);
            var toSign = Encoding.UTF8.GetBytes(stringToSign);
            return algo.ComputeSignature(toSign, credential.Data);
        }

        /// <summary>
        /// Headers ["(request-target)", "Host", "Date"] for GET /Hooks?a=1 give "get /hooks?a=1",
        /// then "host: &lt;value&gt;" and "date: &lt;value&gt;", each line ending in
        /// Environment.NewLine, followed by the body.
        /// </summary>
        private static async Task<string> BuildSigningStringAsync(IWrappedHttpRequest request, IEnumerable<string> headersToSign)
        {
            var sb = new StringBuilder();

            for (var i = 0; i < headersToSign.Count(); i++)
            {
                var currentHeader = headersToSign.ElementAt(i);
                if (currentHeader == SignatureAuthenticationHeaderValue.RequestTarget)
                {
                    // Only the method and path-and-query are used here, both lowercased; the host
                    // is signed only if listed as a header.
                    sb.Append(request.Method.ToLowerInvariant()).Append(' ').Append(request.RequestUri.PathAndQuery.ToLowerInvariant());
                }
                else
                {
                    if (!request.Headers.TryGetValue(currentHeader, out var value))
                    {
                        // Every listed header must be present; a missing one makes signing throw.
                        throw new InvalidOperationException("Header '" + currentHeader + "' is required for signature but is not present in the request");
                    }

                    // The header name is lowercased but its values stay as sent, joined by ", ".
                    sb.Append(currentHeader.ToLowerInvariant()).Append(": ");
                    var count = value.Count;
                    for (var j = 0; j < count; j++)
                    {
                        var subValue = value.ElementAt(j);
                        sb.Append(subValue);
                        if (j < count - 1)
                        {
                            sb.Append(", ");
                        }
                    }
                }

                sb.AppendLine();
            }

            // The body follows the last line directly, with no separator.
            var content = await request.ReadContentAsync();
            return sb.Append(content).ToString();
        }
    }
}
