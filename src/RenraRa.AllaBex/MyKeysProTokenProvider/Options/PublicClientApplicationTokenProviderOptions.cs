using Microsoft.Identity.Client;

namespace RenraRa.AllaBex.MyKeysProTokenProvider.Options
{
    /// <summary>
    /// The public client application (client id, instance, tenant, redirect uri) and the scopes its tokens are asked for.
    /// </summary>
    public class PublicClientApplicationTokenProviderOptions : PublicClientApplicationOptions
    {
        public string[] Scopes { get; set; }
    }
}
