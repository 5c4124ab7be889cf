using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    /// <summary>
    /// <see cref="IServiceClient"/> over an <see cref="HttpClient"/>: the interceptors and response handlers
    /// travel with each request and are run by the client's message handler.
    /// </summary>
    public class HttpServiceClient : IServiceClient
    {
        private readonly HttpClient client;
        private readonly List<IRequestInterceptor> interceptors;

        public HttpServiceClient(HttpClient client, IEnumerable<IRequestInterceptor> interceptors)
        {
            this.client = client;
            this.interceptors = new List<IRequestInterceptor>(interceptors);
        }

        public void AddInterceptor(RequestInterceptor interceptor)
        {
            interceptors.Add(new DelegatingRequestInterceptor(interceptor));
        }

        public Task<HttpResponseMessage> GetAsync(string uri, RequestOptions options = null) =>
            SendAsync(HttpMethod.Get, uri, null, options);

        public async Task<T> GetAsync<T>(string uri, RequestOptions options = null) =>
            await ReadAsync<T>(await GetAsync(uri, options));

        public Task<HttpResponseMessage> PostAsync(string uri, HttpContent content, RequestOptions options = null) =>
            SendAsync(HttpMethod.Post, uri, content, options);

        public async Task<T> PostAsync<T>(string uri, object body) =>
            await ReadAsync<T>(await SendAsync(HttpMethod.Post, uri, JsonContent.FromObject(body), null));

        public async Task<T> PatchAsync<T>(string uri, object body) =>
            await ReadAsync<T>(await SendAsync(HttpMethod.Patch, uri, JsonContent.FromObject(body), null));

        private static Task<T> ReadAsync<T>(HttpResponseMessage response) =>
            response.EnsureSuccessStatusCode().ReadContentAsync<T>();

        private Task<HttpResponseMessage> SendAsync(HttpMethod method, string uri, HttpContent content, RequestOptions options)
        {
            var request = new HttpRequestMessage(method, uri) { Content = content };
            request.AddInterceptors(interceptors);
            if (options != null)
            {
                request.AddInterceptors(options.Interceptors);
            }

            return client.SendAsync(request);
        }
    }
}
