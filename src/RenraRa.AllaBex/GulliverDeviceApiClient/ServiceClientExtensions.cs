/*
 * Registers the DFU client under the name GulliverDeviceApi with empty options and attaches error
 * handlers. It returns the builder so callers can configure it further.
 */
using RenraRa.AllaBex.ServiceModel.ServiceClient.Api;
using Microsoft.Extensions.DependencyInjection;

namespace RenraRa.AllaBex.GulliverDeviceApiClient
{
    public static class ServiceClientExtensions
    {
        public static IApiClientBuilder AddGulliverDeviceApiClient(this IServiceCollection services)
        {
            return services.AddApiClient<IGulliverDeviceApiClient, GulliverDeviceApiClient>("GulliverDeviceApi", options =>
            {
            }).AddErrorHandlers();
        }
    }
}
