using System;
using System.Linq;
using System.Threading.Tasks;
using RenraRa.AllaBex.MyKeysProTokenProvider.Options;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Identity.Client;

namespace RenraRa.AllaBex.MyKeysProTokenProvider
{
    /// <summary>
    /// Signs the user in with MSAL: silently from the token cache, else interactively.
    /// </summary>
    public class PublicClientApplicationTokenProvider : ITokenProvider
    {
        private readonly IPublicClientApplication application;
        private readonly string[] scopes;

        public PublicClientApplicationTokenProvider(IOptions<PublicClientApplicationTokenProviderOptions> options)
        {
            application = PublicClientApplicationBuilder.CreateWithApplicationOptions(options.Value).Build();
            scopes = options.Value.Scopes;
        }

        public async Task<string> GetTokenAsync()
        {
            var account = (await application.GetAccountsAsync()).FirstOrDefault();
            try
            {
                return (await application.AcquireTokenSilent(scopes, account).ExecuteAsync()).AccessToken;
            }
            catch (MsalUiRequiredException)
            {
                return (await application.AcquireTokenInteractive(scopes).ExecuteAsync()).AccessToken;
            }
        }
    }

    public static class ServiceCollectionTokenProviderExtensions
    {
        public static IServiceCollection AddPublicClientApplicationTokenProvider(
            this IServiceCollection services, Action<PublicClientApplicationTokenProviderOptions> configure)
        {
            services.Configure(configure);
            services.AddSingleton<ITokenProvider, PublicClientApplicationTokenProvider>();
            return services;
        }
    }
}
