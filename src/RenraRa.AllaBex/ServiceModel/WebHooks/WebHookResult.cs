/*
 * Immutable outcome of one delivery; the sender uses status -1, with the exception text as
 * Content, when no response arrived.
 */
namespace RenraRa.AllaBex.ServiceModel.WebHooks;

public class WebHookResult
{
	public int StatusCode { get; }

	public string Content { get; }

	public bool Success { get; }

	public WebHookResult(int statusCode, string content, bool success)
	{
		StatusCode = statusCode;
		Content = content;
		Success = success;
	}

	public override string ToString()
	{
		return $"Status: {StatusCode}, Success: {Success}, Content: {Content}";
	}
}
