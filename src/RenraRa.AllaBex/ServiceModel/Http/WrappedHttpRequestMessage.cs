/*
 * Adapts an HttpRequestMessage to IWrappedHttpRequest by passing through its method, URI and
 * headers, and by reading its body as a string.
 */
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;

namespace RenraRa.AllaBex.ServiceModel.Http
{
    public class WrappedHttpRequestMessage : IWrappedHttpRequest
    {
        public WrappedHttpRequestMessage(HttpRequestMessage request)
        {
            this.Request = request;
        }

        public string Method => Request.Method.Method;

        public Uri? RequestUri => Request.RequestUri;
        /// <summary>
        /// A new dictionary is built on every access, and it holds only the request headers, not
        /// the content headers.
        /// </summary>
        public IDictionary<string, StringValues> Headers => Request.Headers.ToDictionary(h => h.Key, h => new StringValues(h.Value.ToArray()));

        public HttpRequestMessage Request { get; }

        /// <summary>
        /// The request must have content, or this throws.
        /// </summary>
        public async Task<string> ReadContentAsync() => await Request.Content!.ReadAsStringAsync();
    }
}
