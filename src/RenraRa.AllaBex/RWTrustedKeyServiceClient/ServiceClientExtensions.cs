/*
 * Registers the key-service client for dependency injection, under either the default endpoint
 * name or a given one, and returns the builder for further setup.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using RenraRa.AllaBex.ServiceModel.ServiceClient.Api;

namespace RenraRa.AllaBex.RWTrustedKeyServiceClient
{
    public static class ServiceClientExtensions
    {
        public static IApiClientBuilder AddRWTrustedKeyServiceClient(this IServiceCollection services, IConfiguration configuration)
        {
            return AddRWTrustedKeyServiceClient(services, "RWTrustedKeyService", configuration);
        }

        public static IApiClientBuilder AddRWTrustedKeyServiceClient(this IServiceCollection services, string endpointName, IConfiguration configuration)
        {
            // The client's constructor needs an IMemoryCache, so the cache is registered here
            // alongside the client.
            services.AddMemoryCache();

            return services.AddApiClient<IRWTrustedKeyServiceClient, RWTrustedKeyServiceClient>(endpointName, options =>
            {
                options.UseMkpAuthorizationConventions(configuration, "RWTrustedKeyApi");
            }).AddErrorHandlers();
        }
    }
}
