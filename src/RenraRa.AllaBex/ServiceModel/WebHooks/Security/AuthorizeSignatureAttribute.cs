/*
 * Authorize attribute that limits authentication to the scheme named "Signature".
 */
using Microsoft.AspNetCore.Authorization;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Security
{
    public class AuthorizeSignatureAttribute : AuthorizeAttribute
    {
        public AuthorizeSignatureAttribute()
        {
            AuthenticationSchemes = "Signature";
        }
    }
}
