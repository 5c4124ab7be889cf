// Stand-in for the product's web services that the code calls (MyKeysPro API, Gulliver device API,
// media service, OBD device service, trusted key service, claim issuer): one small ASP.NET server on
// 127.0.0.1. Its state lives in memory and is computed from the requests; it refuses a request
// without a bearer token.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace RenraRa.AllaBex.Stubs
{
    public static class StubServer
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        public static WebApplication Build(params string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.WebHost.UseUrls(builder.Configuration["urls"] ?? DefaultUrl);

            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                if (!context.Request.Headers.Authorization.ToString().StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await next();
            });
            app.MapMyKeysPro();
            app.MapGulliverDeviceApi();
            app.MapClaimIssuer();
            app.MapTrustedKey();
            app.MapObdDeviceService();
            app.MapMediaService();

            return app;
        }
    }
}
