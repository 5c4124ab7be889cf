using RenraRa.AllaBex.ServiceModel.ServiceClient;
using RenraRa.AllaBex.MyKeysProTokenProvider;
using Microsoft.Extensions.DependencyInjection;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient.Api
{
    public static class ServiceCollectionApiClientExtensions
    {
        /// <summary>
        /// Registers <typeparamref name="TInterface"/>, made with a service client of the <paramref name="endpointName"/>
        /// endpoint that runs the response handlers added to the returned builder.
        /// </summary>
        public static IApiClientBuilder AddApiClient<TInterface, TImplementation>(
            this IServiceCollection services, string endpointName, Action<ApiClientOptions> configure)
            where TInterface : class
            where TImplementation : class, TInterface
        {
            var options = new ApiClientOptions();
            configure.Invoke(options);

            var builder = new ApiClientBuilder();
            services.AddTransient<TInterface>(provider =>
            {
                var handlers = builder.HandlerTypes
                    .Select(type => (IResponseHandler)ActivatorUtilities.CreateInstance(provider, type))
                    .ToList();
                var client = provider.GetRequiredService<IServiceClientFactory>().Create(endpointName);
                client.AddInterceptor(request =>
                {
                    request.AddHandlers(handlers);
                    return Task.CompletedTask;
                });
                if (options.UseBearerToken)
                {
                    var tokenProvider = provider.GetRequiredService<ITokenProvider>();
                    client.AddInterceptor(async request =>
                        request.SetHeader("Authorization", $"Bearer {await tokenProvider.GetTokenAsync()}"));
                }
                return ActivatorUtilities.CreateInstance<TImplementation>(provider, client);
            });
            return builder;
        }

        private class ApiClientBuilder : IApiClientBuilder
        {
            public List<Type> HandlerTypes { get; } = new List<Type>();

            public IApiClientBuilder AddHandler<THandler>() where THandler : IResponseHandler
            {
                HandlerTypes.Add(typeof(THandler));
                return this;
            }
        }
    }
}
