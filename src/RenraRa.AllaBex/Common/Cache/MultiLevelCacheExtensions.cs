/*
 * Registration helper plus UTF-8 string wrappers over IMultiLevelCache. Call AddMultiLevelCache
 * after an IDistributedCache has been registered. It adds the cache as a singleton.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.Common.Cache
{
    public static class MultiLevelCacheExtensions
    {
        public static IServiceCollection AddMultiLevelCache(this IServiceCollection services)
        {
            services.AddMemoryCache();

            // This checks only that some IDistributedCache registration exists. The memory cache
            // has already been added even when this throws.
            if (!services.Any(x => x.ServiceType == typeof(Microsoft.Extensions.Caching.Distributed.IDistributedCache)))
            {
                throw new Exception("You must setup a IDistributedCache implementation first!");
            }

            services.AddSingleton<IMultiLevelCache, MultiLevelCache>();
            return services;
        }

        public static async Task<string> GetStringAsync(this IMultiLevelCache multiLevelCache, string cacheIdentifier, MultiLevelCacheOptions options = null, CancellationToken cancellationToken = new CancellationToken())
        {
            var cachedItems = await multiLevelCache.GetAsync(cacheIdentifier, options, cancellationToken);

            // Cancellation noticed after the fetch returns null, the same as a miss, so callers
            // cannot tell the two apart.
            if (cancellationToken.IsCancellationRequested || cachedItems == null)
            {
                return null;
            }

            return Encoding.UTF8.GetString(cachedItems);
        }

        public static Task SetStringAsync(this IMultiLevelCache multiLevelCache, string cacheIdentifier, string value, MultiLevelCacheOptions options = null, CancellationToken cancellationToken = new CancellationToken())
        {
            // Empty strings are rejected as well, so an empty string can never be cached; "abc"
            // would be stored as three bytes.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(nameof(value));
            }

            var val = Encoding.UTF8.GetBytes(value);

            return multiLevelCache.SetAsync(cacheIdentifier, val, options, cancellationToken);
        }
    }
}
