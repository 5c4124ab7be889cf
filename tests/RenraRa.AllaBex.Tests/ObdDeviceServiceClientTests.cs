using System.Net;
using Microsoft.Extensions.DependencyInjection;
using RenraRa.AllaBex.ObdDeviceService.Models;
using RenraRa.AllaBex.ObdDeviceServiceClient;
using RenraRa.AllaBex.ServiceModel.ServiceClient.Api;
using Xunit;

namespace RenraRa.AllaBex.Tests
{
    public class ObdDeviceServiceClientTests : IAsyncLifetime
    {
        private StubServerFixture server;
        private IObdDeviceServiceClient client;

        public async Task InitializeAsync()
        {
            server = await StubServerFixture.StartAsync();
            client = server.BuildServices(new[] { "ObdDeviceService" },
                    (services, configuration) => services.AddObdDeviceServiceClient(configuration))
                .GetRequiredService<IObdDeviceServiceClient>();
        }

        public async Task DisposeAsync()
        {
            await server.DisposeAsync();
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
        public async Task ImmoBlocksOfAnUnknownDeviceAreNotFound()
        {
            var unknown = await Assert.ThrowsAsync<ApiException>(() => client.GetDeviceTransponderImmoBlocksAsync("OBSA9999", "00001A2B"));
            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        }
    }
}
