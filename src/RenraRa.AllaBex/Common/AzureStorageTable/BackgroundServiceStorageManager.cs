/*
 * Keeps the latest run record per background service in one Azure table and reads it back. The
 * constructor opens the configured table and creates it if missing, so construction makes a
 * network call. Writes and single-row reads both copy RowKey into PartitionKey, giving each
 * service key its own partition with one row that every upsert replaces. Failed runs are found by
 * a status query across the whole table.
 */
using Azure.Data.Tables;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.Common.AzureStorageTable
{
    public class BackgroundServiceStorageManager : IBackgroundServiceStorageManager
    {
        private TableClient LatestTableClient { get; set; }

        public BackgroundServiceStorageManager(IOptions<AzureStorageOption> options)
        {

            var backgroundServiceStorageConfig = options.Value.BackgroundService;
            var client = new TableServiceClient(backgroundServiceStorageConfig.ConnectionString);
            LatestTableClient = client.GetTableClient(backgroundServiceStorageConfig.LatestUpdateTable);
            LatestTableClient.CreateIfNotExists();
        }

        public async Task UpsertLatestTableAsync(BackgroundServiceStorage data)
        {
            // Both timestamps must be set because they feed the duration; a null data reference is
            // reported here as an ArgumentException, not a NullReferenceException.
            if (data == null || string.IsNullOrWhiteSpace(data.RowKey) || data.Start == DateTime.MinValue || data.End == DateTime.MinValue)
            {
                throw new ArgumentException("Invalid storage data");
            }
            data.PartitionKey = data.RowKey;
            data.DurationMinutes = GetDuration(data);
            await LatestTableClient.UpsertEntityAsync<BackgroundServiceStorage>(data, TableUpdateMode.Replace);

        }

        private static int GetDuration(BackgroundServiceStorage data)
        {
            // The cast truncates toward zero: Start 10:00:00 and End 11:30:45 give 90.75 minutes,
            // stored as 90.
            return (int)data.End.Subtract(data.Start).TotalMinutes;
        }

        public async Task<DateTime> GetLastSuccessRunAsync(BackgroundServiceStorage data)
        {
            if (string.IsNullOrWhiteSpace(data.RowKey))
            {
                throw new ArgumentException("Row key is empty");
            }
            // Overwrites the caller's PartitionKey so the lookup uses the same key the upsert
            // stored.
            data.PartitionKey = data.RowKey;
            var getResults = await LatestTableClient.GetEntityIfExistsAsync<BackgroundServiceStorage>(data.PartitionKey, data.RowKey);
            // Status must equal "Success" exactly; a missing row and a row with any other status
            // both yield DateTime.MinValue.
            return getResults.HasValue && getResults.Value.Status == "Success" ? getResults.Value.Start : DateTime.MinValue;
        }

        public async Task<IEnumerable<BackgroundServiceStorage>> GetFailedAsync()
        {
            var results = new List<BackgroundServiceStorage>();
            // The SDK turns the lambda into a server-side filter; every page is drained into the
            // list before returning.
            var query = LatestTableClient.QueryAsync<BackgroundServiceStorage>(x => x.Status == "Failed");

            await foreach (var r in query)
            {
                results.Add(r);
            }
            return results;
        }
    }

}
