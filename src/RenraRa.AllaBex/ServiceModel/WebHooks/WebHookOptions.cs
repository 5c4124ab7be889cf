/*
 * Delivery settings with defaults: retry delays cap at one hour, messages expire after ten days,
 * and each HTTP send is cancelled after ten seconds; UserAgent and ApplicationDiscriminator start
 * null.
 */
using RenraRa.AllaBex.ServiceModel.WebHooks.Storage;
using System;

namespace RenraRa.AllaBex.ServiceModel.WebHooks;

public class WebHookOptions
{
	public TimeSpan MaxRetryInterval { get; set; }

	public TimeSpan MaxTimeToLive { get; set; }

	public TimeSpan SendTimeout { get; set; }

	public string UserAgent { get; set; }

	public string ApplicationDiscriminator { get; set; }

	public StorageOptions StorageOptions { get; set; }

	public WebHookOptions()
	{
		MaxRetryInterval = TimeSpan.FromHours(1.0);
		MaxTimeToLive = TimeSpan.FromDays(10.0);
		SendTimeout = TimeSpan.FromSeconds(10.0);
		StorageOptions = new StorageOptions();
	}
}
