using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    public class ServiceClientFactory : IServiceClientFactory
    {
        private readonly ServiceClientHandler handler;
        private readonly IEndpointResolver endpointResolver;
        private readonly ServiceClientOptions options;
        private readonly IEnumerable<IRequestInterceptor> interceptors;

        public ServiceClientFactory(
            ServiceClientHandler handler,
            IEndpointResolver endpointResolver,
            IOptions<ServiceClientOptions> options,
            IEnumerable<IRequestInterceptor> interceptors)
        {
            this.handler = handler;
            this.endpointResolver = endpointResolver;
            this.options = options.Value;
            this.interceptors = interceptors;
        }

        public IServiceClient Create(string serviceName)
        {
            var client = new HttpClient(handler, false)
            {
                BaseAddress = endpointResolver.Resolve(serviceName),
                Timeout = options.RequestTimeout
            };
            return new HttpServiceClient(client, interceptors);
        }

        public IServiceClient Create(string serviceName, IHeaderDictionary headers)
        {
            var client = Create(serviceName);
            client.AddInterceptor(request =>
            {
                if (headers.TryGetValue(HeaderNames.Authorization, out var authorization))
                {
                    request.SetHeader(HeaderNames.Authorization, authorization);
                }
                return Task.CompletedTask;
            });
            return client;
        }
    }
}
