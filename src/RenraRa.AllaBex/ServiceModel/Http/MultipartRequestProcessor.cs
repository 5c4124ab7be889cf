/*
 * Streams a multipart/form-data request one section at a time. File sections are passed straight
 * to the caller's callback, while form fields are collected and returned as a form value provider
 * for model binding.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using System.Globalization;
using Microsoft.Extensions.Primitives;
using Microsoft.AspNetCore.Http.Extensions;

namespace RenraRa.AllaBex.ServiceModel.Http
{
    public class MultipartRequestProcessor : IMultipartRequestProcessor
    {
        public async Task<FormValueProvider> ProcessRequestAsync(
            HttpRequest request,
            Func<Stream, string, string, Task> processFile)
        {
            // The boundary comes from the Content-Type header with its quotes removed; a content
            // type that is not multipart/form-data throws before any of the body is read.
            var boundary = HeaderUtilities.RemoveQuotes(ParseMediaType(request.ContentType).Boundary).ToString();
            var reader = new MultipartReader(boundary, request.Body);
            var accumulater = new KeyValueAccumulator();
            MultipartSection? section;
            while ((section = await reader.ReadNextSectionAsync()) is not null)
            {
                // Sections whose Content-Disposition cannot be parsed are skipped silently.
                if (ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var contentDisposition))
                {
                    if (contentDisposition.IsFileDisposition())
                    {
                        // The plain filename parameter takes precedence over the encoded filename*
                        // form.
                        var fileName = contentDisposition.FileName.HasValue
                            ? contentDisposition.FileName.Value
                            : contentDisposition.FileNameStar.Value;
                        // The callback is awaited before the next section is read, so it has to
                        // consume the section stream before it returns.
                        await processFile(section.Body, fileName!, section.ContentType!);
                    }
                    else if (contentDisposition.IsFormDisposition())
                    {
                        using var sectionReader = new StreamReader(section.Body);
                        var key = contentDisposition.Name.Value;
                        var value = await sectionReader.ReadToEndAsync();
                        // Repeated field names are kept, each value being added under the same
                        // key.
                        accumulater.Append(key!, value);
                    }
                }
            }

            var formCollection = new FormCollection(accumulater.GetResults());
            // Field values are converted using the current culture.
            return new FormValueProvider(BindingSource.Form, formCollection,
                CultureInfo.CurrentCulture);
        }

        private MediaTypeHeaderValue ParseMediaType(string contentType)
        {
            // The media type must equal "multipart/form-data" exactly.
            if (MediaTypeHeaderValue.TryParse(contentType, out var mediaType) &&
                mediaType.MediaType == "multipart/form-data")
            {
                return mediaType;
            }

            throw new InvalidOperationException("Content type must be multipart/form-data.");
        }
    }
}
