using Microsoft.AspNetCore.Http;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Receivers
{
    /// <summary>
    /// Null resolver for event name. Always returns null.
    /// </summary>
    internal class NullEventNameResolver : IWebHookEventNameResolver
    {
        /// <summary>
        /// A null name only matches actions whose EventName is also null.
        /// </summary>
        public string GetEventName(HttpContext context)
        {
            return null;
        }
    }
}
