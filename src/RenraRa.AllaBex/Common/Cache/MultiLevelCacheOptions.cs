using System;

namespace RenraRa.AllaBex.Common.Cache
{
    public class MultiLevelCacheOptions
    {
        /// <summary>
        /// memory cache (l1) expirations
        /// </summary>
        public TimeSpan? L1SlidingTimeout { get; set; }
        public DateTimeOffset? L1AbsoluteTimeout { get; set; }

        /// <summary>
        /// distributed cache (l2) expirations
        /// </summary>
        public TimeSpan? L2SlidingTimeout { get; set; }
        public DateTimeOffset? L2AbsoluteTimeout { get; set; }
    }
}
