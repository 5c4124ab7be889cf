/*
 * Names the Azure storage queue and tables used for webhooks and gives each a default;
 * ConnectionString and KeyBlobPath have none and stay null unless configured.
 */
namespace RenraRa.AllaBex.ServiceModel.WebHooks.Storage;

public class StorageOptions
{
	public string ConnectionString { get; set; }

	public string DispatchQueueName { get; set; }

	public string WebHookStoreName { get; set; }

	public string CredentialStoreName { get; set; }

	public string MessageStoreName { get; set; }

	public string KeyBlobPath { get; set; }

	public StorageOptions()
	{
		DispatchQueueName = "webhook-dispatch";
		WebHookStoreName = "subscriptions";
		MessageStoreName = "messages";
		CredentialStoreName = "credentials";
	}
}
