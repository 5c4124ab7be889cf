using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using RenraRa.AllaBex.Common.WPF.UpdateHandler.Models;
using RenraRa.AllaBex.Common.WPF.UpdateHandler.Services;
using RenraRa.AllaBex.MediaService.InstallerDownloadClient;
using Xunit;

namespace RenraRa.AllaBex.Tests
{
    public class UpdateCheckTests
    {
        private const string Installer = "GulliverDeviceSetup";

        // The version UpdateCheckService compares with: under dotnet test the entry assembly is the test host.
        private static readonly Version Running = Assembly.GetEntryAssembly().GetName().Version;

        private static string InstallerFolder(Version version, Version minimumVersion, byte[] content)
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllBytes(Path.Combine(folder, "GulliverDeviceSetup.msi"), content);
            File.WriteAllText(Path.Combine(folder, Installer + ".json"), JsonSerializer.Serialize(
                new { fileName = "GulliverDeviceSetup.msi", version, minimumVersion }));
            return folder;
        }

        private static ServiceProvider Services(StubServerFixture server) =>
            server.BuildServices(new[] { "MediaService" }, (services, _) =>
            {
                services.AddInstallerDownloadClient();
                services.AddTransient<IUpdateCheckService, UpdateCheckService>();
            });

        [Theory]
        [InlineData(1, false, UpdateCheckStatus.UpdateAvailable)]
        [InlineData(1, true, UpdateCheckStatus.RequiredToUpdate)]
        [InlineData(0, false, UpdateCheckStatus.NoUpdate)]
        public async Task ComparesTheServedInstallerWithTheRunningVersion(int newerBy, bool minimumAbove, UpdateCheckStatus expected)
        {
            var version = new Version(Running.Major + newerBy, Running.Minor, Running.Build, Running.Revision);
            var minimum = minimumAbove ? new Version(Running.Major, Running.Minor + 1) : Running;
            var folder = InstallerFolder(version, minimum, new byte[] { 1 });
            await using var server = await StubServerFixture.StartAsync($"--Media:InstallerFolder={folder}");
            using var services = Services(server);

            var status = await services.GetRequiredService<IUpdateCheckService>().GetUpdateStatusAsync(Installer);

            Assert.Equal((expected, version, Installer, "GulliverDeviceSetup.msi"), (status.Status, status.AvailableVersion, status.Name, status.FileName));
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task AServerThatDoesNotAnswerGivesNoUpdate()
        {
            var server = await StubServerFixture.StartAsync();
            using var services = Services(server);
            await server.DisposeAsync();

            var status = await services.GetRequiredService<IUpdateCheckService>().GetUpdateStatusAsync(Installer);

            Assert.Equal(UpdateCheckStatus.NoUpdate, status.Status);
        }

        [Fact]
        public async Task DownloadsTheServedInstallerWithItsMD5()
        {
            var content = RandomNumberGenerator.GetBytes(5000);
            var folder = InstallerFolder(new Version(9, 0), null, content);
            await using var server = await StubServerFixture.StartAsync($"--Media:InstallerFolder={folder}");
            using var services = Services(server);

            var download = await services.GetRequiredService<IInstallerDownloadClient>().DownloadInstallerAsync(Installer);

            using var received = new MemoryStream();
            await download.Stream.CopyToAsync(received);
            Assert.Equal(content.Length, download.Length);
            Assert.Equal(content, received.ToArray());
            Assert.Equal(MD5.HashData(content), download.MD5);
            Directory.Delete(folder, true);
        }
    }
}
