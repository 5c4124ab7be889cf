/*
 * Flattens a message and the result of one delivery into a history record; Date is when the
 * message was created, not when this attempt ran.
 */
using Newtonsoft.Json;
using System;

namespace RenraRa.AllaBex.ServiceModel.WebHooks;

public class MessageHistoryEntry
{
	public DateTimeOffset Date { get; set; }

	public string To { get; set; }

	public string Event { get; set; }

	public int Attempt { get; set; }

	public string Message { get; set; }

	public int StatusCode { get; set; }

	public string Response { get; set; }

	public bool Success { get; set; }

	private static readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings
	{
		Formatting = Formatting.Indented
	};

	public MessageHistoryEntry(Message message, WebHookResult result)
	{
		Date = message.Date;
		To = message.To;
		Event = message.Event;
		Attempt = message.Attempt;
		StatusCode = result.StatusCode;
		Success = result.Success;
		Response = result.Content;
		// The whole message, payload included, is kept as indented JSON.
		Message = JsonConvert.SerializeObject(message, serializerSettings);
	}
}
