using System.Net;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using RenraRa.AllaBex.ServiceModel.ErrorHandling;
using RenraRa.AllaBex.ServiceModel.Http;
using Xunit;

namespace RenraRa.AllaBex.Tests
{
    public class ServiceModelServerTests
    {
        [Fact]
        public async Task UseProblemDetailsAnswersExceptionsWithProblemJson()
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            Hellang.Middleware.ProblemDetails.ProblemDetailsExtensions.AddProblemDetails(builder.Services);
            builder.Services.AddControllers();
            await using var app = builder.Build();
            app.UseProblemDetails();
            app.MapGet("/fail", (Func<string>)(() => throw new InvalidOperationException("device busy")));
            await app.StartAsync();

            using var response = await new HttpClient().GetAsync(app.Urls.First() + "/fail");

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Equal("application/problem+json", response.Content.Headers.ContentType?.MediaType);
            Assert.Contains("\"status\":500", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public void SetErrorAndGetExtensionRoundTripErrors()
        {
            var problem = new ProblemDetails().SetError("E1", "device busy").SetError("E2", "no branch");

            var errors = problem.GetExtension<List<Error>>("errors");

            Assert.Equal(new[] { "E1:device busy", "E2:no branch" }, errors.Select(e => e.Code + ":" + e.Message));
            Assert.Null(problem.GetExtension<List<Error>>("warnings"));
        }

        [Fact]
        public async Task ChunkedRequestContentIsCopied()
        {
            var request = new DefaultHttpContext().Request;
            request.Headers.TransferEncoding = "chunked";
            request.ContentType = "application/octet-stream";
            request.Body = System.IO.Pipelines.PipeReader.Create(new MemoryStream(new byte[] { 1, 2, 3 })).AsStream();

            var content = request.CopyContent();

            Assert.Equal(new byte[] { 1, 2, 3 }, await content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task MultipartProcessorSplitsFilesFromFormFields()
        {
            var file = new ByteArrayContent(new byte[] { 1, 2, 3 });
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            var content = new MultipartFormDataContent { { new StringContent("RW5"), "device" }, { file, "image", "fw.bin" } };
            var request = new DefaultHttpContext().Request;
            request.ContentType = content.Headers.ContentType.ToString();
            request.Body = await content.ReadAsStreamAsync();
            var files = new List<string>();

            var form = await new MultipartRequestProcessor().ProcessRequestAsync(request, async (stream, name, type) =>
            {
                var buffer = new MemoryStream();
                await stream.CopyToAsync(buffer);
                files.Add($"{name} {type} {buffer.Length}");
            });

            Assert.Equal("RW5", form.GetValue("device").FirstValue);
            Assert.Equal(new[] { "fw.bin application/octet-stream 3" }, files);
            request.ContentType = "application/json";
            await Assert.ThrowsAsync<InvalidOperationException>(() => new MultipartRequestProcessor().ProcessRequestAsync(request, null));
        }
    }
}
