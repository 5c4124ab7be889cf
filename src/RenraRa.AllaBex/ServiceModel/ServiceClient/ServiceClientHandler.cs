using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    /// <summary>
    /// Runs the interceptors a request carries before it is sent, and its response handlers
    /// (the last added first) on the response.
    /// </summary>
    public class ServiceClientHandler : DelegatingHandler
    {
        public ServiceClientHandler(HttpMessageHandler innerHandler) : base(innerHandler)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var interceptors = request.GetInterceptors();
            for (var i = 0; i < interceptors.Count; i++)
            {
                await interceptors[i].InterceptAsync(request);
            }

            var response = await base.SendAsync(request, cancellationToken);
            foreach (var handler in request.GetHandlers().AsEnumerable().Reverse())
            {
                await handler.HandleAsync(response);
            }

            return response;
        }
    }
}
