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
        /// The MyKeysPro authorization conventions in their plainest form: every request of the client carries the
        /// bearer token of the registered <see cref="RenraRa.AllaBex.MyKeysProTokenProvider.ITokenProvider"/>
        /// (the signed-in user's token). The <paramref name="configuration"/> and <paramref name="apiName"/> are
        /// not read: the one token provider signs in for every API.
        /// </summary>
        public void UseMkpAuthorizationConventions(IConfiguration configuration, string apiName)
        {
            UseBearerToken = true;
        }
    }
}
