/*
 * Lets callers log a message and its delivery result without building the history entry
 * themselves.
 */
using System.Threading.Tasks;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Storage;

internal static class MessageHistoryExtensions
{
	public static Task AddAsync(this IMessageHistory history, Message message, WebHookResult result)
	{
		return history.AddAsync(new MessageHistoryEntry(message, result));
	}
}
