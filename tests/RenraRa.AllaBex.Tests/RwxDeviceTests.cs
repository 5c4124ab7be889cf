using Microsoft.Extensions.DependencyInjection;
using RenraRa.AllaBex.Devices;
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
        private readonly ServiceProvider services = new ServiceCollection().AddRwxDevice().BuildServiceProvider();
        private readonly IRwxMutableDeviceManager deviceManager;

        public RwxDeviceTests() => deviceManager = services.GetRequiredService<IRwxMutableDeviceManager>();

        public void Dispose()
        {
            foreach (var device in deviceManager.Devices)
            {
                device.Dispose();
            }
            standIn.Dispose();
            services.Dispose();
        }

        // What UsbWatcherBase.CheckPort and StartWithDeviceManager do for a discovered port.
        private async Task<DeviceEventArgs> ConnectAsync()
        {
            var connected = new TaskCompletionSource<DeviceEventArgs>();
            deviceManager.DeviceConnected += (_, e) => connected.TrySetResult(e);

            var device = services.GetRequiredService<IDeviceFactory>().Create($"Channel=USB;Port={standIn.PortName}");
            Assert.Equal(KnownProducts.SmartAerialPlus, await ((IIdentifiable)device).IdentifyAsync());
            Assert.True(deviceManager.Add((IRwxDevice)device));

            return await connected.Task.WaitAsync(Timeout);
        }

        private async Task<IRwxDevice> ConnectedDeviceAsync() => (IRwxDevice)(await ConnectAsync()).Device;

        [Fact]
        public async Task ConnectedDeviceCarriesItsSerialNumberAndHardware()
        {
            var device = (await ConnectAsync()).Device;

            Assert.Equal(standIn.SerialNumber, device.SerialNumber);
            Assert.Equal(standIn.SerialNumber.RWxDeviceId(), device.Id);
            Assert.Equal(HardwareType.SmartAerialPlus, device.State.HardwareInfo.Hardware);
            Assert.Equal(HardwareType.SmartAerialPlus, device.SerialNumber.RWxHardwareType());
            Assert.Equal(DeviceEnvironment.production, device.State.Environment());
        }

        [Fact]
        public async Task SettingsChangeOnTheDevice()
        {
            var device = await ConnectedDeviceAsync();

            await device.SetRegisteredAsync(true);
            var settings = await device.SetWiFiSettingsPincode(123456);

            Assert.True(standIn.Registered);
            Assert.Equal(123456, standIn.WiFiSettingsPincode);
            Assert.Equal(123456, settings.WiFiSettingsPincode);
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

        [Theory]
        [InlineData("s3cret-pass", WiFiConnectionState.Connected)]
        [InlineData("wrong", WiFiConnectionState.Failed)]
        public async Task ConnectingToAPassphraseNetworkNeedsTheRightPassword(string password, WiFiConnectionState expected)
        {
            var device = await ConnectedDeviceAsync();
            var status = new TaskCompletionSource<WiFiStatus>();
            using var subscription = device.WhenWiFiStatusReceived(s => Task.FromResult(status.TrySetResult(s)));

            await device.ConnectToWiFiAsync(new WiFiConnectionRequest { Ssid = "Workshop", Password = password });

            Assert.Equal(expected, (await status.Task.WaitAsync(Timeout)).State);
            Assert.Equal(expected == WiFiConnectionState.Connected, standIn.KnownNetworks.Contains("Workshop"));
        }

        [Fact]
        public async Task UnpluggedDeviceRaisesDeviceDisconnected()
        {
            var device = await ConnectedDeviceAsync();
            var disconnected = new TaskCompletionSource<DeviceEventArgs>();
            deviceManager.DeviceDisconnected += (_, e) => disconnected.TrySetResult(e);

            standIn.Dispose();

            Assert.Same(device, (await disconnected.Task.WaitAsync(Timeout)).Device);
            Assert.False(device.IsConnected);
        }

        [Theory]
        [InlineData("PRODUCTIONTOOL")]
        [InlineData("8ZZZZZZZZZZZZZZZZZZZZZZZZZ")]
        public void SerialNumberThatIsNoDeviceIdIsRefused(string serialNumber)
        {
            Assert.ThrowsAny<ArgumentException>(() => serialNumber.RWxDeviceId());
        }
    }
}
