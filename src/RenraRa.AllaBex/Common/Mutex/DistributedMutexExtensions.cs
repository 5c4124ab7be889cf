/*
 * Shorthand overloads over a distributed mutex's AcquireAsync. AcquireAsync here passes an
 * infinite wait timeout. Each TryAcquireAsync overload without a wait argument passes a zero wait,
 * and all of them end in the last overload. That overload turns any exception into false, so
 * callers get a yes or no answer instead of a throw.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.Common.Mutex
{
    public static class DistributedMutexExtensions
    {
        public static Task AcquireAsync(this IDistributedMutex mutex, TimeSpan leaseDuration,
            CancellationToken cancellationToken)
        {
            return mutex.AcquireAsync(
                leaseDuration, 
                Timeout.InfiniteTimeSpan, 
                cancellationToken);
        }

        public static Task<bool> TryAcquireAsync(this IDistributedMutex mutex, TimeSpan leaseDuration,
            CancellationToken cancellationToken)
        {
            return TryAcquireAsync(
                mutex,
                leaseDuration,
                TimeSpan.Zero,
                cancellationToken);
        }

        public static Task<bool> TryAcquireAsync(this IDistributedMutex mutex,
            CancellationToken cancellationToken = default)
        {
            // With no lease argument, the lease is one minute and there is no waiting.
            return TryAcquireAsync(
                mutex,
                TimeSpan.FromMinutes(1),
                TimeSpan.Zero,
                cancellationToken);
        }

        public static async Task<bool> TryAcquireAsync(this IDistributedMutex mutex, TimeSpan leaseDuration,
            TimeSpan waitTimout, CancellationToken cancellationToken)
        {
            try
            {
                await mutex.AcquireAsync(
                    leaseDuration,
                    waitTimout,
                    cancellationToken);

                return true;
            }
            catch (Exception)
            {
                // Every exception, cancellation included, becomes false, so the caller cannot tell
                // a mutex that was not obtained apart from any other failure.
                return false;
            }
        }
        
    }
}
