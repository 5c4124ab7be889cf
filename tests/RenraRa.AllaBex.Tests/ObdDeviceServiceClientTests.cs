using System.Net;
using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using RenraRa.AllaBex.ObdDeviceService.Models;
using RenraRa.AllaBex.ObdDeviceServiceClient;
using RenraRa.AllaBex.ServiceModel.ServiceClient.Api;
using Xunit;

namespace RenraRa.AllaBex.Tests
{
    public class ObdDeviceServiceClientTests : IAsyncLifetime
    {
        private readonly string firmware = Directory.CreateTempSubdirectory().FullName;
        private StubServerFixture server;
        private IObdDeviceServiceClient client;

        public async Task InitializeAsync()
        {
            server = await StubServerFixture.StartAsync($"--ObdDevice:FirmwareFolder={firmware}");
            client = server.BuildServices(new[] { "ObdDeviceService" },
                    (services, configuration) => services.AddObdDeviceServiceClient(configuration))
                .GetRequiredService<IObdDeviceServiceClient>();
        }

        public async Task DisposeAsync()
        {
            await server.DisposeAsync();
            Directory.Delete(firmware, true);
        }

        private static ObdDevice Snoop() => new ObdDevice
        {
            SerialNo = "OBSA0001", ProductType = "OBDSnoop", Variant = "OBD Snoop ID88", ProductionId = Guid.NewGuid()
        };

        [Fact]
        public async Task CreatedDeviceIsFoundAndItsTypeChanges()
        {
            Assert.True(await client.CheckConnectionAsync());
            var created = await client.CreateDeviceAsync(Snoop());

            Assert.Equal("OBSA0001", (await client.GetObdDeviceAsync(created.DeviceId.Value)).SerialNo);
            Assert.Equal(created.DeviceId, (await client.GetObdDeviceAsync("OBSA0001")).DeviceId);
            Assert.Equal(created.DeviceId, (await client.GetDeviceFromProductionId(created.ProductionId)).DeviceId);
            await client.UpdateDeviceTypeAsync(new ObdDeviceTypeUpdate
            {
                ProductionId = created.ProductionId, SerialNo = "OBSA0001", ProductType = "OBDSnoop", Variant = "OBD Snoop ID47"
            });
            Assert.Equal("OBD Snoop ID47", (await client.GetObdDeviceAsync("OBSA0001")).Variant);
        }

        [Fact]
        public async Task UnknownDeviceComesBackAsNone()
        {
            Assert.Null(await client.GetObdDeviceAsync(Guid.NewGuid()));
            Assert.Null(await client.GetObdDeviceAsync("OBSA9999"));
            Assert.Null(await client.GetDeviceFromProductionId(Guid.NewGuid()));
        }

        [Fact]
        public async Task TestResultsComeBackByStation()
        {
            var productionId = Guid.NewGuid();

            foreach (var station in new[] { 1, 2, 2 })
            {
                await client.StoreProductionTestResultAsync(new ProductionTestResult { ProductionId = productionId, StationNumber = station });
            }
            await client.StoreProductionTestResultAsync(new ProductionTestResult { ProductionId = Guid.NewGuid(), StationNumber = 2 });

            Assert.Equal(3, (await client.GetProductionTestResultsAsync(productionId)).Count);
            var second = await client.GetProductionTestResultsAsync(productionId, 2);
            Assert.Equal(new[] { 2, 2 }, second.Select(r => r.StationNumber));
        }

        [Fact]
        public async Task ApplicationFirmwareAgreesWithItsInfo()
        {
            Directory.CreateDirectory(Path.Combine(firmware, "Application", "OBDSnoop"));
            File.WriteAllBytes(Path.Combine(firmware, "Application", "OBDSnoop", "snoop_app_1.4.2.bin"), RandomNumberGenerator.GetBytes(3000));
            await client.CreateDeviceAsync(Snoop());

            var info = await client.GetApplicationFirmwareInfoAsync("OBSA0001");
            var file = await client.GetApplicationFirmwareFileAsync("OBSA0001");

            Assert.Equal(("snoop_app_1.4.2.bin", "1.4.2"), (info.Name, info.Version));
            Assert.Equal(MD5.HashData(file), info.MD5);
        }

        [Fact]
        public async Task ImmoBlocksComeBackForADeviceAndTransponder()
        {
            var created = await client.CreateDeviceAsync(Snoop());

            var blocks = await client.GetDeviceTransponderImmoBlocksAsync("OBSA0001", "00001A2B");

            var block = Assert.Single(blocks);
            Assert.Equal((created.DeviceId.Value, "ID88ImmoBlock", 16), (block.ObdDeviceId, block.Type, block.Data.Length));
            Assert.Equal(new[] { "00001A2B" }, block.TransponderIds);
            Assert.Equal(block.Data, (await client.GetDeviceTransponderImmoBlocksAsync("OBSA0001", "00001A2B"))[0].Data);
            var unknown = await Assert.ThrowsAsync<ApiException>(() => client.GetDeviceTransponderImmoBlocksAsync("OBSA9999", "00001A2B"));
            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        }
    }
}
