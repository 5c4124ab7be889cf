/*
 * Signature scheme options; adds nothing to AuthenticationSchemeOptions.
 */
using Microsoft.AspNetCore.Authentication;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Security
{
    internal class SignatureAuthenticationOptions : AuthenticationSchemeOptions
    {
    }
}
