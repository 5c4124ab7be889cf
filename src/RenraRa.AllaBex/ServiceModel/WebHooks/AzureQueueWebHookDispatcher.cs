/*
 * Turns an event into one queued message per webhook subscribed to it, each kept invisible on an
 * Azure Storage queue for a back-off delay. The message overload is also the retry path, so each
 * call raises Attempt and waits longer before the message becomes visible.
 */
using RenraRa.AllaBex.ServiceModel.WebHooks.Storage;
using Microsoft.Extensions.Options;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Queue;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.ServiceModel.WebHooks;

internal class AzureQueueWebHookDispatcher : IWebHookDispatcher
{
	private readonly IWebHookStore hookStore;
	private readonly WebHookOptions options;
	private readonly CloudQueue queue;
	/// <summary>
	/// Nulls are left out of the queued JSON, and reference cycles in the payload are skipped
	/// instead of failing serialization.
	/// </summary>
	private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
	{
		ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		NullValueHandling = NullValueHandling.Ignore
	};

	public IBackOffStrategy BackOffStrategy { get; set; }

	public AzureQueueWebHookDispatcher(IOptions<WebHookOptions> injectedOptions, IWebHookStore hookStore)
	{
		this.hookStore = hookStore;
		options = injectedOptions.Value;
		StorageOptions storageOptions = options.StorageOptions;
		queue = CloudStorageAccount.Parse(storageOptions.ConnectionString).CreateCloudQueueClient()
			.GetQueueReference(storageOptions.DispatchQueueName);
		// With the default one-hour MaxRetryInterval, this gives 2400 slots of 1500 ms and a top
		// exponent of 12.
		BackOffStrategy = new ExponentialBackOffStrategy
		{
			MaxDelay = options.MaxRetryInterval,
			MillisecondsPerSlot = 1500L,
			Resolution = 2000
		};
	}

	public async Task DispatchAsync(string eventName, object data)
	{
		foreach (WebHook webHook in await hookStore.GetWebHooks(eventName))
		{
			Message message = new Message(eventName, data)
			{
				To = webHook.Endpoint,
				ExpiryDate = DateTimeOffset.Now.Add(options.MaxTimeToLive)
			};
			await DispatchAsync(message);
		}
	}

	public async Task DispatchAsync(Message message)
	{
		if (!(await queue.ExistsAsync()))
		{
			await queue.CreateAsync();
		}
		// Raised first so the queued JSON and the delay share the new count; a fresh message goes
		// out as attempt 1, delayed 0 ms.
		message.Attempt++;
		string content = JsonConvert.SerializeObject(message, SerializerSettings);
		CloudQueueMessage queueMessage = new CloudQueueMessage(content);
		TimeSpan initialVisibilityDelay = BackOffStrategy.CalculateDelay(message.Attempt);
		await queue.AddMessageAsync(queueMessage, options.MaxTimeToLive, initialVisibilityDelay, null, null);
	}
}
