using Microsoft.AspNetCore.Http;

namespace RenraRa.AllaBex.Common.Http
{
    public interface IHttpRequestDetails
    {
        /// <summary>
        /// returns client IP using several ways
        /// </summary>
        /// <returns></returns>
        string ClientIP();

        /// <summary>
        /// The country reported by Cloudflare for the current request.
        /// </summary>
        string CloudflareDetectedCountry();
    }
}
