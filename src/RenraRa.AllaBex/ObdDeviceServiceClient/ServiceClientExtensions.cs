/*
 * Registers ObdDeviceServiceClient in dependency injection as the implementation of
 * IObdDeviceServiceClient, bound to a named endpoint. The one-argument overload uses the endpoint
 * name "ObdDeviceService". Both overloads add a memory cache, apply authorization conventions read
 * from configuration under "ObdDeviceAPI", and attach error handlers. They return the builder so
 * callers can configure it further.
 */
using RenraRa.AllaBex.ObdDeviceService.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RenraRa.AllaBex.ServiceModel.ServiceClient.Api;

namespace RenraRa.AllaBex.ObdDeviceServiceClient
{
    public static class ServiceClientExtensions
    {
        public static IApiClientBuilder AddObdDeviceServiceClient(this IServiceCollection services, IConfiguration configuration)
        {
            return AddObdDeviceServiceClient(services, "ObdDeviceService", configuration);
        }

        public static IApiClientBuilder AddObdDeviceServiceClient(this IServiceCollection services, string endpointName, IConfiguration configuration)
        {
            // Registered alongside the client; AddMemoryCache adds its services only once, so
            // repeated calls are harmless.
            services.AddMemoryCache();
            return services.AddApiClient<IObdDeviceServiceClient, ObdDeviceServiceClient>(endpointName, options =>
            {
                options.UseMkpAuthorizationConventions(configuration, "ObdDeviceAPI");
            })
            .AddErrorHandlers();
        }
    }
}
