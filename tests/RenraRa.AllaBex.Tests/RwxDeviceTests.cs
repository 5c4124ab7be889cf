using Microsoft.Extensions.DependencyInjection;
using RenraRa.AllaBex.Devices;
using RenraRa.AllaBex.Devices.Connectors.Usb;
using RenraRa.AllaBex.Devices.Products;
using RenraRa.AllaBex.RwxDevice;
using RenraRa.AllaBex.RwxDevice.Integration.Usb;
using RenraRa.AllaBex.RwxDevice.Model;
using RenraRa.AllaBex.RwxDevice.Model.Wifi;
using RenraRa.AllaBex.RWxCommon.Extensions;
using RenraRa.AllaBex.Stubs;
using Xunit;

namespace RenraRa.AllaBex.Tests
{
    public class RwxDeviceTests : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        private readonly RwxDeviceStandIn standIn = new(HardwareType.SmartAerialPlus)
        {
            Networks = { new("Workshop", "passphrase", "s3cret-pass"), new("Guest", "open") },
        };
        private readonly ServiceProvider services = new ServiceCollection().AddSingleton<IUsbWatcher, PortWatcher>().AddRwxDevice().BuildServiceProvider();
        private readonly IRwxMutableDeviceManager deviceManager;
        private readonly PortWatcher watcher;

        public RwxDeviceTests()
        {
            deviceManager = services.GetRequiredService<IRwxMutableDeviceManager>();
            watcher = PortWatcher.Start(services);
        }

        public void Dispose()
        {
            foreach (var device in deviceManager.Devices)
            {
                device.Dispose();
            }
            standIn.Dispose();
            services.Dispose();
        }

        private async Task<IRwxDevice> ConnectedDeviceAsync()
        {
            var connected = new TaskCompletionSource<DeviceEventArgs>();
            deviceManager.DeviceConnected += (_, e) => connected.TrySetResult(e);

            await watcher.PlugInAsync(standIn);

            return (IRwxDevice)(await connected.Task.WaitAsync(Timeout)).Device;
        }

        [Fact]
        public async Task ConnectedDeviceCarriesItsSerialNumberAndHardware()
        {
            var discovered = new TaskCompletionSource<Guid>();
            watcher.DeviceDiscovered += (_, e) => discovered.TrySetResult(e.ProductId);

            var device = await ConnectedDeviceAsync();

            Assert.Equal(KnownProducts.SmartAerialPlus, await discovered.Task);
            Assert.Equal(standIn.SerialNumber, device.SerialNumber);
            Assert.Equal(standIn.SerialNumber.RWxDeviceId(), device.Id);
            Assert.Equal(HardwareType.SmartAerialPlus, device.State.HardwareInfo.Hardware);
            Assert.Equal(HardwareType.SmartAerialPlus, device.SerialNumber.RWxHardwareType());
            Assert.Equal(DeviceEnvironment.production, device.State.Environment());
        }

        [Fact]
        public async Task ErrorReplySurfacesAsDeviceException()
        {
            var device = await ConnectedDeviceAsync();

            var error = await Assert.ThrowsAsync<DeviceException>(() => device.SetWiFiSettingsPincode(1234567));

            Assert.Equal((int)DeviceError.InvalidParameter, error.Code);
            Assert.Equal($"InvalidParameter ({(int)DeviceError.InvalidParameter})", error.Message);
            Assert.Equal(0, standIn.WiFiSettingsPincode);
        }

        [Fact]
        public async Task ScanListsTheNetworksInReach()
        {
            var device = await ConnectedDeviceAsync();

            var scan = await device.ScanWiFiNetworksAsync();

            Assert.Equal(new[] { "Workshop", "Guest" }, scan.Networks.Select(n => n.Ssid));
        }

        [Fact]
        public async Task AWrongPassphraseFailsToConnect()
        {
            var device = await ConnectedDeviceAsync();
            var status = new TaskCompletionSource<WiFiStatus>();
            using var subscription = device.WhenWiFiStatusReceived(s => Task.FromResult(status.TrySetResult(s)));

            await device.ConnectToWiFiAsync(new WiFiConnectionRequest { Ssid = "Workshop", Password = "wrong" });

            Assert.Equal(WiFiConnectionState.Failed, (await status.Task.WaitAsync(Timeout)).State);
            Assert.DoesNotContain("Workshop", standIn.KnownNetworks);
        }
    }
}
