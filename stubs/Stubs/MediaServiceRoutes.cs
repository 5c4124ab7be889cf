// Stand-in for the media service that hands out the product's installers: for an installer name, the
// manifest <name>.json of the folder given by the Media:InstallerFolder setting ({ "fileName", "version",
// "minimumVersion" }) and the installer file it names, sent with its MD5.
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace RenraRa.AllaBex.Stubs
{
    public static class MediaServiceRoutes
    {
        public static void MapMediaService(this WebApplication app)
        {
            var folder = app.Configuration["Media:InstallerFolder"] ?? string.Empty;

            app.MapGet("/api/installers/{name}", (string name) =>
            {
                var manifest = Manifest(folder, name);
                return manifest == null
                    ? Results.NotFound()
                    : Results.Ok(new { Name = name, manifest.FileName, manifest.Version, manifest.MinimumVersion });
            });

            app.MapGet("/api/installers/{name}/download", (string name, HttpContext context) =>
            {
                var manifest = Manifest(folder, name);
                if (manifest == null)
                {
                    return Results.NotFound();
                }
                var file = Path.Combine(folder, manifest.FileName);
                context.Response.Headers["Content-MD5"] = Convert.ToBase64String(MD5.HashData(File.ReadAllBytes(file)));
                return Results.File(file, "application/octet-stream");
            });
        }

        private static InstallerManifest Manifest(string folder, string name)
        {
            var file = Path.Combine(folder, name + ".json");
            return File.Exists(file)
                ? JsonSerializer.Deserialize<InstallerManifest>(File.ReadAllText(file), JsonSerializerOptions.Web)
                : null;
        }

        private record InstallerManifest(string FileName, Version Version, Version MinimumVersion);
    }
}
