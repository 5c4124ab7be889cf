/*
 * Registers the storage options from a caller-supplied action and the storage manager as
 * transient, so each resolution builds a new table client and ensures the table exists.
 */
using Microsoft.Extensions.DependencyInjection;

namespace RenraRa.AllaBex.Common.AzureStorageTable
{
    public static class AzureStorageServiceCollectionExtensions
    {
        public static void AddAzureStorage(this IServiceCollection services, System.Action<AzureStorageOption> config)
        {
            services.Configure(config);
            services.AddTransient<IBackgroundServiceStorageManager, BackgroundServiceStorageManager>();
        }
    }
}
