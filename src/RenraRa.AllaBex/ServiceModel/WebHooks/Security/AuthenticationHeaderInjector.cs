/*
 * Outgoing HTTP handler that asks each value provider in turn for an Authorization value. It adds
 * the first non-blank value and then sends through its own inner HttpClientHandler. Once one
 * provider answers, later providers are skipped; if none answers, the request goes out without the
 * header.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Net.Http.Headers;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Security
{
    public class AuthenticationHeaderInjector : DelegatingHandler
    {
        private readonly IEnumerable<IAuthenticationValueProvider> providers;

        public AuthenticationHeaderInjector(IEnumerable<IAuthenticationValueProvider> providers)
            : base(new HttpClientHandler())
        {
            this.providers = providers;
        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            foreach (var provider in providers)
            {
                string authorization = await provider.GetAuthenticationValue(request);
                if (!string.IsNullOrWhiteSpace(authorization))
                {
                    request.Headers.Add(HeaderNames.Authorization, authorization);
                    break;
                }
            }

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
