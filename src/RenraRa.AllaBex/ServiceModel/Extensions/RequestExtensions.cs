/*
 * Reads an optional country code from the X-Country-Code request header, with GetCountryCode built
 * on a private header lookup.
 */
using Microsoft.AspNetCore.Http;

namespace RenraRa.AllaBex.ServiceModel.Extensions
{
    public static class RequestExtensions
    {
        public static string? GetCountryCode(this HttpRequest request)
        {
            const string headerName = "X-Country-Code";
            var headerValue = request.GetHeaderValue(headerName);
            // A missing header and the placeholder "Unknown", in any casing, both become null; for
            // example "UNKNOWN" gives null while "SE" is returned unchanged.
            if (headerValue is null || headerValue.Equals("Unknown", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return headerValue;
        }

        private static string? GetHeaderValue(
            this HttpRequest request,
            string headerName)
        {
            if (!request.Headers.TryGetValue(headerName, out var value))
            {
                return null;
            }
            // Several values under one header are joined by the StringValues conversion.
            return value.ToString();

        }
    }
}
