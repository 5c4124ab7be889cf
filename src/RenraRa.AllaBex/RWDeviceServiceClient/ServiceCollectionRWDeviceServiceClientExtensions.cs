using RenraRa.AllaBex.RWDeviceServiceClient.Handlers;
using RenraRa.AllaBex.ServiceModel.ServiceClient.Api;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace RenraRa.AllaBex.RWDeviceServiceClient
{
    /// <summary>
    /// Extension methods for adding the API client and its services to <see cref="IServiceCollection"/>.
    /// </summary>
    public static class ServiceCollectionRWDeviceServiceClientExtensions
    {
        public static IApiClientBuilder AddRWDeviceServiceClient(this IServiceCollection services, IConfiguration configuration)
        {
            // Reads the endpoint from the "RWDeviceService" configuration section.
            return services.AddRWDeviceServiceClient("RWDeviceService", configuration);
        }

        /// <summary>
        /// Configures the service collection with an RWDeviceService client.
        /// </summary>
        /// <param name="services">The service collection.</param>
        /// <param name="endpointName">The configuration section name.</param>
        /// <param name="configuration">The configuration.</param>
        public static IApiClientBuilder AddRWDeviceServiceClient(this IServiceCollection services, string endpointName, IConfiguration configuration)
        {
            // AddMemoryCache only adds services not yet registered, so repeated calls are
            // harmless.
            services.AddMemoryCache();

            return services
                .AddApiClient<IRWDeviceServiceClient, RWDeviceServiceClient>(endpointName, options =>
                {
                    // Authorization always reads "RWDeviceAPI", whatever endpointName is.
                    options.UseMkpAuthorizationConventions(configuration, "RWDeviceAPI");
                })
                .AddErrorHandlers()
                    .AddHandler<BillingErrorHandler>();
        }
    }
}
