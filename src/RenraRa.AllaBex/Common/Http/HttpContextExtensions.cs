/*
 * Shortcuts that forward from an HttpContext to the HttpRequest extensions for the client IP and
 * the Cloudflare country.
 */
using Microsoft.AspNetCore.Http;

namespace RenraRa.AllaBex.Common.Http
{
    public static class HttpContextExtensions
    {
        public static string ClientIp(this HttpContext httpContext)
        {
            return httpContext.Request.ClientIp();
        }

        public static string CloudflareDetectedCountry(this HttpContext httpContext)
        {
            return httpContext.Request.CloudflareDetectedCountry();
        }
    }
}
