/*
 * A subscription; setting Endpoint trims trailing slashes (a null endpoint throws), and setting
 * Event lowercases it while keeping null as null.
 */
using System;

namespace RenraRa.AllaBex.ServiceModel.WebHooks;

public class WebHook
{
	private string endpoint;

	private string eventName;

	public Guid Id { get; set; }

	public string Endpoint
	{
		get
		{
			return endpoint;
		}
		set
		{
			endpoint = value.ToNormalizedUri();
		}
	}

	public string Event
	{
		get
		{
			return eventName;
		}
		set
		{
			eventName = value?.ToLower();
		}
	}
}
