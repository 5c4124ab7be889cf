using Microsoft.Extensions.DependencyInjection;
using RenraRa.AllaBex.GulliverDeviceApiClient;
using RenraRa.AllaBex.GulliverEndUserTools.Common.Services;
using Xunit;

namespace RenraRa.AllaBex.Tests
{
    public class GulliverDeviceApiTests
    {
        [Fact]
        public async Task DownloadsTheLatestDfuPackage()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllBytes(Path.Combine(folder, "1.0.dfu"), new byte[] { 1, 0 });
            File.WriteAllBytes(Path.Combine(folder, "1.1.dfu"), new byte[] { 1, 1, 7 });
            File.SetLastWriteTimeUtc(Path.Combine(folder, "1.0.dfu"), DateTime.UtcNow.AddDays(-1));
            await using var server = await StubServerFixture.StartAsync($"--Gulliver:PackageFolder={folder}");
            using var services = server.BuildServices(new[] { "GulliverDeviceApi" }, (services, _) =>
            {
                services.AddGulliverDeviceApiClient();
                services.UseGulliverDeviceApiDfuDownloader();
            });

            var package = await services.GetRequiredService<IDfuPackageDownloader>().GetLatestDfuPackageAsync("RW5A00012345");

            Assert.Equal(new byte[] { 1, 1, 7 }, package);
            Directory.Delete(folder, true);
        }
    }
}
