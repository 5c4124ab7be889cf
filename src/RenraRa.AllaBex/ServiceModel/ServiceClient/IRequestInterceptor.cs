using System.Net.Http;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    public delegate Task RequestInterceptor(HttpRequestMessage request);

    public interface IRequestInterceptor
    {
        Task InterceptAsync(HttpRequestMessage request);
    }

    public class DelegatingRequestInterceptor : IRequestInterceptor
    {
        private readonly RequestInterceptor interceptor;

        public DelegatingRequestInterceptor(RequestInterceptor interceptor)
        {
            this.interceptor = interceptor;
        }

        public Task InterceptAsync(HttpRequestMessage request) => interceptor(request);
    }
}
