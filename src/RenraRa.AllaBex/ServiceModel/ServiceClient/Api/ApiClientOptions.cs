using Microsoft.Extensions.Configuration;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient.Api
{
    public class ApiClientOptions
    {
        /// <summary>
        /// Whether the client's requests carry the bearer token of the registered
        /// <see cref="RenraRa.AllaBex.MyKeysProTokenProvider.ITokenProvider"/>.
        /// </summary>
        public bool UseBearerToken { get; private set; }

        /// <summary>
        /// Applies the MyKeysPro authorization conventions: every request of the client carries the bearer token
        /// of the registered <see cref="RenraRa.AllaBex.MyKeysProTokenProvider.ITokenProvider"/>, the signed-in
        /// user's token, whatever the API.
        /// </summary>
        /// <param name="configuration">The application's configuration.</param>
        /// <param name="apiName">The name of the API the client calls.</param>
        public void UseMkpAuthorizationConventions(IConfiguration configuration, string apiName)
        {
            UseBearerToken = true;
        }
    }
}
