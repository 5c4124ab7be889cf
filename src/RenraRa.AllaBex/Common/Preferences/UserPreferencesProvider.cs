/*
 * Fetches the current user's preferences from the user service and caches them by user object id
 * for 15 seconds. The incoming request's Cache-Control header governs both sides: no-cache skips
 * the cache lookup and is also forwarded to the user service. The interceptor registered in the
 * constructor copies the caller's Authorization header onto each outgoing call.
 */
using RenraRa.AllaBex.Authentication;
using RenraRa.AllaBex.Common.Cache;
using RenraRa.AllaBex.ServiceModel.ServiceClient;
using Microsoft.AspNetCore.Http;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Net.Http.Headers;
using Microsoft.Extensions.Primitives;

namespace RenraRa.AllaBex.Common.Preferences
{
    public class UserPreferencesProvider : IUserPreferencesProvider
    {
        private readonly IServiceClient client;
        private readonly ICacheProvider cacheProvider;
        private readonly IHttpContextAccessor contextProvider;

        public UserPreferencesProvider(
            IServiceClientFactory clientFactory,
            ICacheProvider cacheProvider,
            IHttpContextAccessor contextProvider)
        {
            this.contextProvider = contextProvider;
            this.cacheProvider = cacheProvider;

            client = clientFactory.Create("user-service");
            client.AddInterceptor(AddHeaders);
        }

        private HttpContext HttpContext => contextProvider.HttpContext;

        private bool IsCachingAllowed()
        {
            // A missing or unparsable header allows caching; only an explicit no-cache forbids it.
            string cacheControlHeader = HttpContext.Request.Headers[HeaderNames.CacheControl];
            if (!CacheControlHeaderValue.TryParse(cacheControlHeader, out var cacheControl))
            {
                return true;
            }

            return !cacheControl.NoCache;
        }

        public async ValueTask<UserPreferences> GetUserPreferences()
        {
            var userId = HttpContext.User.ObjectId();

            bool cachingIsAllowed = IsCachingAllowed();
            if (cachingIsAllowed && cacheProvider.TryGetValueFromCache(userId, out UserPreferences preferences))
            {
                return preferences;
            }

            var result = await client.GetAsync<UserPreferences>("api/v2/users/me/preferences");
            // The fetched value is cached even when the lookup was skipped, so a no-cache request
            // refreshes the entry for later callers.
            cacheProvider.SetCache(userId, result, TimeSpan.FromSeconds(15));

            return result;
        }

        /// <summary>
        /// Runs for each request the client sends and reads the HttpContext current at that time,
        /// so it relies on one being present.
        /// </summary>
        private Task AddHeaders(HttpRequestMessage request)
        {
            if (!IsCachingAllowed())
            {
                request.SetHeader(HeaderNames.CacheControl, CacheControlHeaderValue.NoCacheString);
            }

            if (HttpContext.Request.Headers.TryGetValue(HeaderNames.Authorization, out StringValues authorization))
            {
                request.SetHeader(HeaderNames.Authorization, authorization);
            }

            return Task.CompletedTask;
        }
    }
}
