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
            await table.SaveAsync(webHook.Event, webHook.Id.ToString(), webHook);
        }

        public async Task<WebHook> GetWebHook(string eventName, Guid id)
        {
            var result = await table.GetAsync(eventName, id.ToString());
            return result;
        }

        public async Task<IEnumerable<WebHook>> GetWebHooks()
        {
            var result = await table.GetAllAsync();
            return result;
        }

        public async Task<IEnumerable<WebHook>> GetWebHooks(Uri endpoint)
        {
            var filter = Microsoft.WindowsAzure.Storage.Table.TableQuery.GenerateFilterCondition(
                "Endpoint",
                Microsoft.WindowsAzure.Storage.Table.QueryComparisons.Equal,
                endpoint.ToNormalizedString());
            var query = new Microsoft.WindowsAzure.Storage.Table.TableQuery<Microsoft.WindowsAzure.Storage.Table.TableEntityAdapter<WebHook>>().Where(filter);
            var result = await table.ExecuteQueryAsync(query);
            return result;
        }

        public async Task<IEnumerable<WebHook>> GetWebHooks(string eventName)
        {
            var result = await table.GetAllAsync(eventName);
            return result;
        }

        public async Task DeleteWebHook(string eventName, Guid id)
        {
            await table.DeleteAsync(eventName, id.ToString());
        }
    }
}
