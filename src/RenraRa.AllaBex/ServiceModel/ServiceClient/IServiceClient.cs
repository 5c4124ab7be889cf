using System.Net.Http;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    /// <summary>
    /// Calls one of the premise services, resolved by its endpoint name.
    /// </summary>
    public interface IServiceClient
    {
        void AddInterceptor(RequestInterceptor interceptor);

        Task<HttpResponseMessage> GetAsync(string uri, RequestOptions options = null);
        Task<T> GetAsync<T>(string uri, RequestOptions options = null);

        Task<HttpResponseMessage> PostAsync(string uri, HttpContent content, RequestOptions options = null);
        Task<T> PostAsync<T>(string uri, object body);

        Task<T> PatchAsync<T>(string uri, object body);
    }
}
