/*
 * Helpers for forwarding an incoming ASP.NET Core request through HttpClient: one rebuilds the
 * relative target from path and query, and the other wraps the request body as outgoing
 * HttpContent.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Http.Extensions;

namespace RenraRa.AllaBex.ServiceModel.Http
{
    public static class HttpRequestExtensions
    {
        public static string GetPathAndQuery(this HttpRequest request)
        {
            var query = request.QueryString.ToUriComponent();
            // For example, path "/orders" with query "?id=5" gives "/orders?id=5"; an empty query
            // adds nothing.
            return request.Path + query;
        }

        public static HttpContent? CopyContent(this HttpRequest sourceRequest)
        {
            try
            {
                var sourceStream = sourceRequest.Body;
                // The body stream is wrapped rather than buffered, so it is read only when the
                // outgoing request is sent.
                var destinationContent = new StreamContent(sourceStream);
                // a chunked body has no length to read from a stream that cannot seek
                var contentLength = sourceRequest.ContentLength ?? (sourceStream.CanSeek ? (long?)sourceStream.Length : null);
                // A body is forwarded only when it has a non-zero length or a Transfer-Encoding
                // header; an empty or absent body yields null, so no content is sent.
                if (contentLength == 0 || (contentLength == null && StringValues.IsNullOrEmpty(sourceRequest.Headers.TransferEncoding)))
                {
                    return null;
                }

                if (contentLength != null)
                {
                    destinationContent.Headers.Add(HeaderNames.ContentLength, contentLength.ToString());
                }
                destinationContent.Headers.Add(HeaderNames.ContentType, sourceRequest.ContentType);

                // A seekable body that has already been read is rewound so the wrapper sends it
                // from the start.
                if (sourceStream.CanSeek)
                {
                    sourceStream.Seek(0, SeekOrigin.Begin);
                }

                return destinationContent;
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }
    }
}
