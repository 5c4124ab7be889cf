/*
 * Logs delivery attempts in a table partitioned by event name, with row keys ordered by host, then
 * time, then counter.
 */
using Microsoft.Extensions.Options;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Storage;

internal class MessageHistory : IMessageHistory
{
	private readonly AzureTableStore<MessageHistoryEntry> table;

	private static int counter;

	public MessageHistory(IOptions<WebHookOptions> injectedOptions)
	{
		StorageOptions storageOptions = injectedOptions.Value.StorageOptions;
		table = new AzureTableStore<MessageHistoryEntry>(storageOptions.ConnectionString, storageOptions.MessageStoreName);
	}

	public async Task AddAsync(MessageHistoryEntry entry)
	{
		// To must be an absolute URI here, or the Uri constructor throws.
		string hostName = new Uri(entry.To).Host;
		string partitionKey = entry.Event;
		// The atomic, process-wide counter keeps entries from one host apart within the same
		// second.
		string rowKey = $"{hostName}.{DateTime.UtcNow:s}.{Interlocked.Increment(ref counter):000000000}";
		await table.SaveAsync(partitionKey, rowKey, entry);
	}
}
