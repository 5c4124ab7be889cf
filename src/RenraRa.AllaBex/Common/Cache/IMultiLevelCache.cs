using System.Threading;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.Common.Cache
{
    public interface IMultiLevelCache
    {
        Task<byte[]> GetAsync(string cacheIdentifier, MultiLevelCacheOptions options = null, CancellationToken cancellationToken = new CancellationToken());

        Task SetAsync(string cacheIdentifier, byte[] value, MultiLevelCacheOptions options = null, CancellationToken cancellationToken = new CancellationToken());
    }
}
