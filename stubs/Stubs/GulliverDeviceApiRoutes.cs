// Stand-in for the Gulliver device API: serves the newest DFU package file of the folder
// given by the Gulliver:PackageFolder setting.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace RenraRa.AllaBex.Stubs
{
    public static class GulliverDeviceApiRoutes
    {
        public static void MapGulliverDeviceApi(this WebApplication app)
        {
            var folder = app.Configuration["Gulliver:PackageFolder"];

            app.MapGet("/api/dfu/latest/package", () =>
            {
                var newest = Directory.Exists(folder)
                    ? new DirectoryInfo(folder).GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()
                    : null;
                return newest == null
                    ? Results.NotFound()
                    : Results.File(newest.FullName, "application/octet-stream");
            });
        }
    }
}
