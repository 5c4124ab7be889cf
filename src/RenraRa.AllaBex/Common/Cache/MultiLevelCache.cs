/*
 * Two-level byte-array cache that reads the in-process memory cache first and falls back to the
 * distributed cache, copying distributed hits into memory. Writes go to both levels, each with its
 * own sliding and absolute expiry from MultiLevelCacheOptions; with null options, no expiry is set
 * on either level. A memory hit skips the distributed cache, so changes other instances make there
 * show up only after the memory entry expires or is evicted.
 */
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.Common.Cache
{
    public class MultiLevelCache : IMultiLevelCache
    {
        private IMemoryCache _memoryCache;
        private IDistributedCache _distributedCache;

        public MultiLevelCache(IMemoryCache memoryCache, IDistributedCache distributedCache)
        {
            _memoryCache = memoryCache;
            _distributedCache = distributedCache;
        }

        public async Task<byte[]> GetAsync(string cacheIdentifier, MultiLevelCacheOptions options = null, CancellationToken cancellationToken = new CancellationToken())
        {
            // try to get cached items from memory cache
            if (_memoryCache.TryGetValue(cacheIdentifier, out byte[] memoryCachedItems))
            {
                return memoryCachedItems;
            }

            // try to get cached items from distributed cache
            var distributedCachedItems = await _distributedCache.GetAsync(cacheIdentifier, cancellationToken);

            // save cached items to l1 cache if items are not empty
            if (distributedCachedItems != null)
            {
                // Promotion applies only the L1 settings, so the memory copy can outlive the
                // distributed entry it came from.
                _memoryCache.Set(cacheIdentifier, distributedCachedItems,
                    new MemoryCacheEntryOptions
                    {
                        SlidingExpiration = options?.L1SlidingTimeout,
                        AbsoluteExpiration = options?.L1AbsoluteTimeout
                    }
                );
            }
            return distributedCachedItems;
        }

        public Task SetAsync(string cacheIdentifier, byte[] value, MultiLevelCacheOptions options = null, CancellationToken cancellationToken = new CancellationToken())
        {
            // Memory is written first and synchronously, so it holds the value even if the
            // distributed write later fails or is cancelled.
            _memoryCache.Set(cacheIdentifier, value,
                new MemoryCacheEntryOptions
                {
                    SlidingExpiration = options?.L1SlidingTimeout,
                    AbsoluteExpiration = options?.L1AbsoluteTimeout
                }
            );

            // The distributed task is returned without being awaited; callers must await it to see
            // failures.
            return _distributedCache.SetAsync(cacheIdentifier, value,
                new DistributedCacheEntryOptions
                {
                    SlidingExpiration = options?.L2SlidingTimeout,
                    AbsoluteExpiration = options?.L2AbsoluteTimeout
                }, cancellationToken
            );
        }
    }
}
