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
            return request.Path + query;
        }

        public static HttpContent? CopyContent(this HttpRequest sourceRequest)
        {
            try
            {
                var sourceStream = sourceRequest.Body;
                var destinationContent = new StreamContent(sourceStream);
                var contentLength = sourceRequest.ContentLength ?? sourceStream.Length;
                if (contentLength == 0)
                {
                    return null;
                }

                destinationContent.Headers.Add(HeaderNames.ContentLength, contentLength.ToString());
                destinationContent.Headers.Add(HeaderNames.ContentType, sourceRequest.ContentType);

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
