/*
 * Registers HttpRequestDetails as a singleton IHttpRequestDetails only when no implementation is
 * registered yet, so repeated calls change nothing.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Linq;

namespace RenraRa.AllaBex.Common.Http
{
    public static class HttpRequestDetailsExtensions
    {
        public static IServiceCollection AddHttpRequestDetails(this IServiceCollection services)
        {
            if (!services.Any(x => x.ServiceType == typeof(IHttpRequestDetails)))
            {
                services.AddSingleton<IHttpRequestDetails, HttpRequestDetails>();
            }

            return services;
        }
    }
}
