using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    /// <summary>
    /// Passes the address of the client being served on to the called service.
    /// Outside a request (no <see cref="HttpContext"/>) there is nothing to pass.
    /// </summary>
    public class IPForwardingRequestInterceptor : IRequestInterceptor
    {
        private readonly IHttpContextAccessor contextAccessor;
        private readonly ServiceClientOptions options;

        public IPForwardingRequestInterceptor(IHttpContextAccessor contextAccessor, IOptions<ServiceClientOptions> options)
        {
            this.contextAccessor = contextAccessor;
            this.options = options.Value;
        }

        public Task InterceptAsync(HttpRequestMessage request)
        {
            var address = contextAccessor.HttpContext?.Connection.RemoteIpAddress;
            if (address != null)
            {
                request.SetHeader(options.IPForwardingHeaderName, address.ToString());
            }
            return Task.CompletedTask;
        }
    }
}
