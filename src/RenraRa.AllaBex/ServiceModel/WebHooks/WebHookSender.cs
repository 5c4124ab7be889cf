/*
 * Delivers a message by HTTP POST and, if delivery fails before the message expires, hands it back
 * to the dispatcher for a delayed retry; every attempt is then written to the message history.
 * Failures of any kind, timeouts included, come back as a result rather than an exception. One
 * HttpClient, whose handler is built from the authentication providers, serves all sends.
 */
using RenraRa.AllaBex.ServiceModel.WebHooks.Security;
using RenraRa.AllaBex.ServiceModel.WebHooks.Storage;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.ServiceModel.WebHooks;

public class WebHookSender : IWebHookSender
{
	private readonly IWebHookDispatcher dispatcher;

	private readonly IMessageHistory history;

	private readonly WebHookOptions options;

	private readonly HttpClient httpClient;

	public WebHookSender(IWebHookDispatcher dispatcher, IEnumerable<IAuthenticationValueProvider> providers,
		IMessageHistory history, IOptions<WebHookOptions> injectedOptions)
	{
		options = injectedOptions.Value;
		this.dispatcher = dispatcher;
		this.history = history;
		httpClient = new HttpClient(new AuthenticationHeaderInjector(providers));
		if (!string.IsNullOrWhiteSpace(options.UserAgent))
		{
			httpClient.DefaultRequestHeaders.Add(HeaderNames.UserAgent, options.UserAgent);
		}
	}

	public async Task<WebHookResult> SendAsync(Message message)
	{
		WebHookResult result = await SendInternalAsync(message);
		// Re-dispatch runs before logging and raises Attempt, so a retried failure is logged with
		// the next attempt's number; an expired message is logged but not requeued.
		if (!result.Success && message.ExpiryDate > DateTimeOffset.Now)
		{
			await dispatcher.DispatchAsync(message);
		}
		await history.AddAsync(message, result);
		return result;
	}

	private async Task<WebHookResult> SendInternalAsync(Message message)
	{
		try
		{
			using CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(options.SendTimeout);
			// The posted body is {event, date, data} with default JSON settings, so null values
			// are written.
			var content = new
			{
				@event = message.Event,
				date = message.Date,
				data = message.Payload
			};
			using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, message.To)
			{
				Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json")
			};
			using HttpResponseMessage response = await httpClient.SendAsync(request, cancellationTokenSource.Token);
			int statusCode = (int)response.StatusCode;
			string responseContent = await response.Content.ReadAsStringAsync();
			return new WebHookResult(statusCode, responseContent, response.IsSuccessStatusCode);
		}
		catch (Exception ex)
		{
			// A status of -1 marks that no HTTP response was obtained.
			return new WebHookResult(-1, ex.ToString(), success: false);
		}
	}
}
