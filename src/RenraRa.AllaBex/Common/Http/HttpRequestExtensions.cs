/*
 * Reads client details from request headers added by Cloudflare, falling back to the connection's
 * own address for the client IP.
 */
using RenraRa.AllaBex.Common.Model;
using Microsoft.AspNetCore.Http;
using System;

namespace RenraRa.AllaBex.Common.Http
{
    public static class HttpRequestExtensions
    {
        public static RequestLocationInformation CloudflareRequestLocationInformation(this HttpRequest request)
        {
            // Only cf-ipcountry decides whether the location headers are present; any other absent
            // header becomes an empty string, because a missing header yields empty StringValues.
            if (String.IsNullOrEmpty(request.Headers["cf-ipcountry"].ToString()))
            {
                throw new NotSupportedException("CloudFlare visitor location headers not present");
            }

            return new RequestLocationInformation()
            {
                City = request.Headers["cf-ipcity"].ToString(),
                Country = request.Headers["cf-ipcountry"].ToString(),
                Continent = request.Headers["cf-ipcontinent"].ToString(),
                Longitude = request.Headers["cf-iplongitude"].ToString(),
                Latitude = request.Headers["cf-iplatitude"].ToString(),
                Region = request.Headers["cf-region"].ToString(),
                RegionCode = request.Headers["cf-region-code"].ToString(),
                MetroCode = request.Headers["cf-metro-code"].ToString(),
                PostalCode = request.Headers["cf-postal-code"].ToString(),
                Timezone = request.Headers["cf-timezone"].ToString(),
            };
        }

        public static string ClientIp(this HttpRequest request)
        {
            // CF-Connecting-IP wins over the socket address; header lookups ignore case, so
            // CF-IPCountry below and cf-ipcountry above read the same header.
            var cloudflareIpAddress = request.Headers["CF-Connecting-IP"].ToString();
            if (!String.IsNullOrEmpty(cloudflareIpAddress))
            {
                return cloudflareIpAddress;
            }
            // Without the header the remote address is used, and null is returned when the
            // connection has none.
            return request.HttpContext.Connection.RemoteIpAddress?.ToString();
        }

        public static string CloudflareDetectedCountry(this HttpRequest request)
        {
            return request.Headers["CF-IPCountry"].ToString();
        }
    }
}
