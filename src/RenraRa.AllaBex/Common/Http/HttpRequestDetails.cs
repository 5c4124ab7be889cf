/*
 * Reads the client IP and Cloudflare country of the current request through IHttpContextAccessor.
 * Each call uses the HttpContext current at that moment rather than one captured at construction.
 */
using RenraRa.AllaBex.Common.Http;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace RenraRa.AllaBex.Common.Http
{
    public class HttpRequestDetails : IHttpRequestDetails
    {
        private readonly IHttpContextAccessor httpContextAccessor;

        public HttpRequestDetails(IHttpContextAccessor httpContextAccessor)
        {
            this.httpContextAccessor = httpContextAccessor;
        }

        public string ClientIP()
        {
            return httpContextAccessor.HttpContext.Request.ClientIp();
        }

        public string CloudflareDetectedCountry()
        {
            return httpContextAccessor.HttpContext.Request.CloudflareDetectedCountry();
        }
    }
}
