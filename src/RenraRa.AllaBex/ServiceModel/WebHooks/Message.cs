/*
 * Carries one event to one endpoint; Date is stamped in UTC at construction, and Attempt starts at
 * zero and is raised by each dispatch.
 */
using System;

namespace RenraRa.AllaBex.ServiceModel.WebHooks;

public class Message
{
	public string Event { get; }

	public DateTimeOffset Date { get; set; }

	public object Payload { get; }

	public string To { get; set; }

	public DateTimeOffset ExpiryDate { get; set; }

	public int Attempt { get; set; }

	public Message(string @event, object payload)
	{
		Event = @event;
		Date = DateTimeOffset.UtcNow;
		Payload = payload;
	}
}
