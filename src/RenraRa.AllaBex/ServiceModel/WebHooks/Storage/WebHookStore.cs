/*
 * Stores webhook registrations in an Azure table, with the event name as partition key and the id
 * as row key, so a single get or delete needs both. Lookups by event read one partition, while
 * lookups by endpoint filter the Endpoint column by the normalized URI string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Storage
{
    internal class WebHookStore : IWebHookStore
    {
        private readonly AzureTableStore<WebHook> table;

        public WebHookStore(IOptions<WebHookOptions> injectedOptions)
        {
            var storageOptions = injectedOptions.Value.StorageOptions;
            table = new AzureTableStore<WebHook>(storageOptions.ConnectionString, storageOptions.WebHookStoreName);
        }

        public async Task SaveWebHook(WebHook webHook)
        {
            // The id is stored as its default GUID string, the same form GetWebHook and
            // DeleteWebHook build for lookups.
            await table.SaveAsync(webHook.Event, webHook.Id.ToString(), webHook);
        }

        public async Task<WebHook> GetWebHook(string eventName, Guid id)
        {
            return await table.GetAsync(eventName, id.ToString());
        }

        public async Task<IEnumerable<WebHook>> GetWebHooks()
        {
            return await table.GetAllAsync();
        }

        public async Task<IEnumerable<WebHook>> GetWebHooks(Uri endpoint)
        {
            // Builds the filter Endpoint eq '<normalized uri>', an exact string comparison.
            var filter = Microsoft.WindowsAzure.Storage.Table.TableQuery.GenerateFilterCondition(
                "Endpoint",
                Microsoft.WindowsAzure.Storage.Table.QueryComparisons.Equal,
                endpoint.ToNormalizedString());
            var query = new Microsoft.WindowsAzure.Storage.Table.TableQuery<Microsoft.WindowsAzure.Storage.Table.TableEntityAdapter<WebHook>>().Where(filter);
            return await table.ExecuteQueryAsync(query);
        }

        public async Task<IEnumerable<WebHook>> GetWebHooks(string eventName)
        {
            return await table.GetAllAsync(eventName);
        }

        public async Task DeleteWebHook(string eventName, Guid id)
        {
            await table.DeleteAsync(eventName, id.ToString());
        }
    }
}
