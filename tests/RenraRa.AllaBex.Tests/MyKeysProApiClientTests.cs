using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using RenraRa.AllaBex.MyKeysProApiClient;
using RenraRa.AllaBex.MyKeysProApiClient.Models.CustomerService;
using RenraRa.AllaBex.RWxCommon.Extensions;
using RenraRa.AllaBex.ServiceModel.ServiceClient.Api;
using Xunit;

namespace RenraRa.AllaBex.Tests
{
    public class MyKeysProApiClientTests
    {
        private static IMyKeysProApiClient Client(StubServerFixture server) =>
            server.BuildServices(new[] { "MyKeysProApi" }, (services, _) => services.AddMyKeysProApiClient())
                .GetRequiredService<IMyKeysProApiClient>();

        [Fact]
        public async Task BranchesComeBackAsServed()
        {
            await using var server = await StubServerFixture.StartAsync();

            var branches = await Client(server).GetBranchBasicInfoAsync();

            var served = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "branches.json")));
            Assert.Equal(served.Select(b => ((Guid)b["id"], (string)b["name"])), branches.Select(b => (b.Id, b.Name)));
        }

        [Fact]
        public async Task RegistersADeviceOnlyOnce()
        {
            await using var server = await StubServerFixture.StartAsync();
            var client = Client(server);
            var registration = new DeviceReg
            {
                BranchId = (await client.GetBranchBasicInfoAsync())[1].Id,
                ProductTypeId = Guid.NewGuid(),
                SerialNo = "1A000000000000000000012345"
            };

            Assert.False(await client.IsDeviceRegisteredAsync(registration.SerialNo.RWxDeviceId()));
            await client.RegisterBranchDeviceAsync(registration);
            Assert.True(await client.IsDeviceRegisteredAsync(registration.SerialNo.RWxDeviceId()));

            var again = await Assert.ThrowsAsync<ApiException>(() => client.RegisterBranchDeviceAsync(registration));
            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
            Assert.Equal("Device 1A000000000000000000012345 is already registered.", again.Message);
        }
    }
}
