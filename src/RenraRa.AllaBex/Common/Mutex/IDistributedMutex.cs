using System;
using System.Threading;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.Common.Mutex
{
    public interface IDistributedMutex
    {
        Task AcquireAsync(TimeSpan leaseDuration, TimeSpan waitTimeout, CancellationToken cancellationToken);

        Task ReleaseAsync();
    }
}
