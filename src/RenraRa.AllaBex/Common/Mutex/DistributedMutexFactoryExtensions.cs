/*
 * Shorthand overloads that create a distributed mutex from a factory and may acquire it in one
 * step. Overloads without a key pass a null key with fullyQualifyKey false. Overloads with a key
 * pass true. Overloads without a lease duration use one minute. Every acquiring overload ends in
 * the last one, which creates the mutex, acquires it, then returns it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.Common.Mutex
{
    public static class DistributedMutexFactoryExtensions
    {
        public static IDistributedMutex Create(this IDistributedMutexFactory factory)
        {
            return factory.Create(null, false);
        }

        public static IDistributedMutex Create(this IDistributedMutexFactory factory, string key)
        {
            return factory.Create(key, true);
        }

        public static Task<IDistributedMutex> CreateAndAcquireMutexAsync(this IDistributedMutexFactory factory,
            CancellationToken cancellationToken = default)
        {
            return factory.CreateAndAcquireMutexAsync(null, false, TimeSpan.FromMinutes(1), cancellationToken);
        }

        public static Task<IDistributedMutex> CreateAndAcquireMutexAsync(this IDistributedMutexFactory factory,
            TimeSpan leaseDuration, CancellationToken cancellationToken = default)
        {
            return factory.CreateAndAcquireMutexAsync(null, false, leaseDuration, cancellationToken);
        }

        public static Task<IDistributedMutex> CreateAndAcquireMutexAsync(this IDistributedMutexFactory factory,
            string key, CancellationToken cancellationToken = default)
        {
            return factory.CreateAndAcquireMutexAsync(key, true, TimeSpan.FromMinutes(1), cancellationToken);
        }

        public static Task<IDistributedMutex> CreateAndAcquireMutexAsync(this IDistributedMutexFactory factory,
            string key, TimeSpan leaseDuration, CancellationToken cancellationToken = default)
        {
            return factory.CreateAndAcquireMutexAsync(key, true, leaseDuration, cancellationToken);
        }

        public static async Task<IDistributedMutex> CreateAndAcquireMutexAsync(this IDistributedMutexFactory factory,
            string key, bool fullyQualifyKey, TimeSpan leaseDuration, CancellationToken cancellationToken)
        {
            var mutex = factory.Create(key, fullyQualifyKey);

            // This two-argument form goes through the AcquireAsync extension, which passes an
            // infinite wait timeout. If acquiring throws, the exception propagates and the created
            // mutex is never returned.
            await mutex.AcquireAsync(leaseDuration, cancellationToken);

            return mutex;
        }
        
    }
}
