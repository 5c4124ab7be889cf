/*
 * Registers the client under a named endpoint, sets public-client authority options from the given
 * configuration, and adds error handlers.
 */
using RenraRa.AllaBex.ServiceModel.ServiceClient.Api;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace RenraRa.AllaBex.MyKeysProApiServiceClient;

public static class ServiceClientExtensions
{
    public static IApiClientBuilder AddMyKeysProApiClient(this IServiceCollection services, IConfiguration configuration)
    {
        // The default endpoint name is MyKeysProApi; use the other overload for another name.
        return services.AddMyKeysProApiClient("MyKeysProApi", configuration);
    }

    public static IApiClientBuilder AddMyKeysProApiClient(this IServiceCollection services, string endpointName, IConfiguration configuration)
    {
        return services
            .AddApiClient<IMyKeysProApiClient, MyKeysProApiClient>(endpointName, options =>
            {
                // This uses the configuration passed to this method, not one resolved from the
                // container.
                options.UseB2CAuthorityPublicClient(configuration);
            })
            .AddErrorHandlers();
    }
}
