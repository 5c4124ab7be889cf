/*
 * Contract for saving a background service's latest run record, reading its last successful start
 * and listing failed runs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.Common.AzureStorageTable
{
    public interface IBackgroundServiceStorageManager
    {
        Task UpsertLatestTableAsync(BackgroundServiceStorage data);
        Task<IEnumerable<BackgroundServiceStorage>> GetFailedAsync();
        Task<System.DateTime> GetLastSuccessRunAsync(BackgroundServiceStorage data);
    }
}
