/*
 * Reads the event name of an incoming webhook from the top-level "Event" property of its JSON
 * body, then rewinds the body so later readers see it from the start.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Microsoft.AspNetCore.Http;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Receivers
{
    /// <summary>
    /// Implementation of <see cref="WebHookEventNameResolver"/> for MKP.
    /// </summary>
    public class MkpWebHookEventNameResolver : WebHookEventNameResolver
    {
        internal override string GetEventNameFromRequest(HttpRequest request)
        {
            Stream originalBody = request.Body;

            StreamReader reader = new StreamReader(originalBody);
            string requestBody = reader.ReadToEnd();

            // Seek needs a seekable body; the reader is left undisposed, since disposing it would
            // close the request stream.
            originalBody.Seek(0, SeekOrigin.Begin);

            var root = JObject.Parse(requestBody);

            return (string)root["Event"];
        }
    }
}
