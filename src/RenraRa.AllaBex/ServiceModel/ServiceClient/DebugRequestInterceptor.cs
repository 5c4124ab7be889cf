/*
 * Each time a request is intercepted, adds to that request's interceptor list a delegate
 * interceptor that writes the request's ToString() text to the console.
 */
using System;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    internal class DebugRequestInterceptor : IRequestInterceptor
    {
        public Task InterceptAsync(System.Net.Http.HttpRequestMessage request)
        {
            request.AddInterceptor(new RequestInterceptor(r => { Console.WriteLine(r.ToString()); return Task.CompletedTask; } ));
            return Task.CompletedTask;
        }
    }
}
