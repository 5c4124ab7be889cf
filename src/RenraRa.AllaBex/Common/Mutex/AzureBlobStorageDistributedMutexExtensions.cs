using RenraRa.AllaBex.Common.Mutex;
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace RenraRa.AllaBex.Common.Mutex
{
    public static class AzureBlobStorageDistributedMutexExtensions
    {
        /// <summary>
        /// Must be called at most once per service collection. Any IDistributedMutexFactory already
        /// registered, including one from an earlier call to this method, makes it throw.
        /// </summary>
        public static IServiceCollection AddBlobStorageDistributedMutex(this IServiceCollection services, Action<AzureBlobStorageDistributedMutexOptions> options)
        {
            // We don't allow more than one IDistributedMutex since extension methods
            // have no way to know about each other and whether someone may already be using the other.
            if (services.Any(x => x.ServiceType == typeof(IDistributedMutexFactory)))
            {
                throw new ArgumentException("Cannot register more than one type of IDistributedMutexFactory");
            }

            // The options delegate is stored and only runs when the factory's options are first
            // resolved, not here.
            services.Configure(options);
            services.AddSingleton<IDistributedMutexFactory, AzureBlobStorageDistributedMutexFactory>();

            return services;
        }
    }
}
