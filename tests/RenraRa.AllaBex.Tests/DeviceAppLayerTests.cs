using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Dfu;
using Microsoft.Extensions.DependencyInjection;
using RenraRa.AllaBex.Common.Extensions;
using RenraRa.AllaBex.Devices.Connectors.Usb;
using RenraRa.AllaBex.DfuDevice;
using RenraRa.AllaBex.GulliverDeviceApiClient;
using RenraRa.AllaBex.GulliverEndUserTools.Common;
using RenraRa.AllaBex.GulliverEndUserTools.Common.Resources;
using RenraRa.AllaBex.GulliverEndUserTools.Common.Services;
using RenraRa.AllaBex.MyKeysProApiClient;
using RenraRa.AllaBex.MyKeysProApiClient.Models.CustomerService;
using RenraRa.AllaBex.RwxDevice;
using RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;
using RenraRa.AllaBex.RwxDevice.Integration.Usb;
using RenraRa.AllaBex.RwxDevice.Model;
using RenraRa.AllaBex.RwxDevice.Model.Wifi;
using RenraRa.AllaBex.RWxCommon.Extensions;
using RenraRa.AllaBex.Stubs;
using Xunit;

namespace RenraRa.AllaBex.Tests
{
    public class DeviceAppLayerTests : IAsyncLifetime
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private readonly string packages = Directory.CreateTempSubdirectory().FullName;
        private readonly ConcurrentBag<IRwxDevice> devices = new();
        private readonly List<RwxDeviceStandIn> standIns = new();
        private readonly ConcurrentQueue<string> messages = new();
        private StubServerFixture server;
        private ServiceProvider services;
        private IDeviceAppLayer layer;
        private PortWatcher watcher;

        public async Task InitializeAsync()
        {
            server = await StubServerFixture.StartAsync($"--Gulliver:PackageFolder={packages}");
            services = server.BuildServices(new[] { "MyKeysProApi", "GulliverDeviceApi" }, (services, _) =>
            {
                // App.ConfigureServices without its WPF parts
                services.AddSingleton<IUsbWatcher, PortWatcher>();
                services.AddRwxDevice();
                services.AddMyKeysProApiClient();
                services.AddGulliverDeviceApiClient();
                services.UseGulliverDeviceApiDfuDownloader();
                services.AddTransient<IDeviceAppLayer, DeviceAppLayer>();
            });
            layer = services.GetRequiredService<IDeviceAppLayer>();
            layer.RaiseUpdateProgress += (_, message) => Record(message);
            layer.RaiseShowMessage += (title, _) => Record(title);
            layer.RaiseShowError += (title, _) => Record("Error: " + title);
            watcher = PortWatcher.Start(services);
            watcher.DeviceDiscovered += (_, e) => devices.Add((IRwxDevice)e.Device);
        }

        public async Task DisposeAsync()
        {
            layer.Shutdown();
            // The program has one layer on DfuDeviceManager's static events; each test here has its own.
            foreach (var name in new[] { nameof(DfuDeviceManager.DeviceConnected), nameof(DfuDeviceManager.DeviceDisconnected) })
            {
                typeof(DfuDeviceManager).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            }
            foreach (var device in devices)
            {
                device.Dispose();
            }
            standIns.ForEach(s => s.Dispose());
            await services.DisposeAsync();
            await server.DisposeAsync();
            Directory.Delete(packages, true);
        }

        private Task Record(string message)
        {
            messages.Enqueue(message);
            return Task.CompletedTask;
        }

        private RwxDeviceStandIn StandIn(string environment = "production")
        {
            var standIn = new RwxDeviceStandIn(HardwareType.RW5, environment) { Networks = { new("Workshop", "passphrase", "s3cret-pass"), new("Office", "enterprise") } };
            standIn.Booted += s => _ = watcher.PlugInAsync(s);
            standIns.Add(standIn);
            return standIn;
        }

        private async Task<bool> SelectAsync(RwxDeviceStandIn standIn)
        {
            var selected = new TaskCompletionSource<bool>();
            layer.RaiseSelectDevice += (device, registered) => Task.FromResult(device.SerialNumber == standIn.SerialNumber && selected.TrySetResult(registered));
            await watcher.PlugInAsync(standIn);
            return await selected.Task.WaitAsync(Timeout);
        }

        private byte[] Package()
        {
            var package = RandomNumberGenerator.GetBytes(20000);
            File.WriteAllBytes(Path.Combine(packages, "rw5_image_collection.bin"), package);
            return package;
        }

        [Fact]
        public async Task ConnectedDeviceIsSelectedWithItsRegistrationThenItsWiFi()
        {
            var standIn = StandIn();
            var client = services.GetRequiredService<IMyKeysProApiClient>();
            await client.RegisterBranchDeviceAsync(new DeviceReg { BranchId = (await client.GetBranchBasicInfoAsync())[0].Id, SerialNo = standIn.SerialNumber, ProductTypeId = HardwareType.RW5.ProductTypeId() });
            var status = new TaskCompletionSource<WiFiStatus>();
            var scan = new TaskCompletionSource<WiFiScanResult>();
            layer.RaiseUpdateWifiStatus += s => Task.FromResult(status.TrySetResult(s));
            layer.RaiseShowWiFiScanResult += s => Task.FromResult(scan.TrySetResult(s));

            Assert.True(await SelectAsync(standIn));

            Assert.True(standIn.Registered);
            Assert.Equal(WiFiConnectionState.Disconnected, (await status.Task.WaitAsync(Timeout)).State);
            Assert.Equal(new[] { "Workshop", "Office" }, (await scan.Task.WaitAsync(Timeout)).Networks.Select(n => n.Ssid));
        }

        [Fact]
        public async Task WiFiRequestsReachTheDevice()
        {
            var standIn = StandIn();
            var connected = new TaskCompletionSource<WiFiStatus>();
            layer.RaiseUpdateWifiStatus += s => Task.FromResult(s.State == WiFiConnectionState.Connected && connected.TrySetResult(s));
            await SelectAsync(standIn);
            var auth = new WPAEnterpriseAuth();
            Encoding.UTF8.GetBytes("Office").CopyTo(auth.SSID, 0);
            auth.sha256 = SHA256.HashData(auth.ToBytes().AsSpan(0, Marshal.SizeOf<WPAEnterpriseAuth>() - 32));

            await layer.SelectWifi(new WiFiNetwork { Ssid = "Workshop", Authentication = "passphrase" }, "s3cret-pass");
            await layer.SetEnterpriseWifi(auth);

            Assert.Equal("Workshop", (await connected.Task.WaitAsync(Timeout)).Profile.Ssid);
            Assert.Contains("Office", standIn.KnownNetworks);
        }

        [Fact]
        public async Task WiFiSettingsPinIsShownAndChanged()
        {
            var standIn = StandIn();
            var shown = new TaskCompletionSource<int?>();
            layer.RaiseShowWiFiSettingsPincode += pin => Task.FromResult(shown.TrySetResult(pin));
            await SelectAsync(standIn);

            await layer.SetWifiSettingsPin(654321);

            Assert.Equal(0, await shown.Task.WaitAsync(Timeout));
            Assert.Equal(654321, standIn.WiFiSettingsPincode);
        }

        [Fact]
        public async Task ProductionDeviceGetsTheLatestImageInItsPartitions()
        {
            var standIn = StandIn();
            var dfu = new RwxDeviceDfuMode(standIn);
            var package = Package();
            await SelectAsync(standIn);

            await layer.UpdateConnectedDevice().WaitAsync(Timeout);

            var mbr = DefaultMasterBootRecord.GetReleaseMBR();
            Assert.Equal(mbr.Serialize(), dfu.Device.Read(mbr["MBR"].StartAddress, 720));
            Assert.Equal(new byte[2], new[] { 0, 64 * 1024 }.Select(offset => dfu.Device.Read(mbr.FindXIPPartition().StartAddress + (ulong)offset, 1)[0]));
            Assert.Equal(package, dfu.Device.Read(mbr.FindMetadataPartition().StartAddress, package.Length));
            Assert.Equal(package, dfu.Device.Read(mbr.FindBackupPartition().StartAddress, package.Length));
            Assert.Equal("Installation Complete", messages.Last());
        }

        [Fact]
        public async Task DevelopmentDeviceGetsNoImage()
        {
            var standIn = StandIn("development");
            var dfu = new RwxDeviceDfuMode(standIn);
            Package();
            await SelectAsync(standIn);

            await layer.UpdateConnectedDevice().WaitAsync(Timeout);

            Assert.Contains("Error: Error during: Installing latest firmware", messages);
            Assert.DoesNotContain("Installation Complete", messages);
            Assert.All(dfu.Device.Read(DefaultMasterBootRecord.GetReleaseMBR().FindMetadataPartition().StartAddress, 4096), b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public async Task UnknownApplicationGetsTheRecoveryBootloaderFirst()
        {
            var standIn = StandIn();
            var dfu = new RwxDeviceDfuMode(standIn, secondStage: false);
            var package = Package();
            await SelectAsync(standIn);

            await layer.UpdateConnectedDevice().WaitAsync(Timeout);

            var bootloader = RecoveryBootloader.GetBytes();
            Assert.Equal(bootloader, dfu.Device.Read(0x08000000 + RecoveryBootloader.GetOffset(), bootloader.Length));
            Assert.Equal(package, dfu.Device.Read(DefaultMasterBootRecord.GetReleaseMBR().FindMetadataPartition().StartAddress, package.Length));
            Assert.Equal(new[] { "Downloading Data", "Updating Bootloader", "Installing Firmware", "Installation complete", "Installation Complete" }, messages.Distinct());
        }

        [Fact]
        public async Task ADeviceConnectingWhileMyKeysProIsDownShowsAnError()
        {
            var standIn = StandIn();
            var error = new TaskCompletionSource<string>();
            layer.RaiseShowError += (title, _) => Task.FromResult(error.TrySetResult(title));
            await server.DisposeAsync();

            await watcher.PlugInAsync(standIn);

            Assert.Equal("Device Error", await error.Task.WaitAsync(Timeout));
        }

        [Fact]
        public async Task DfuOperationsFailWithoutTheDeviceOrOutsideItsMemory()
        {
            var absent = new GulliverDFU("RW5-ABSENT", null);
            for (var attempt = 0; attempt < 2; attempt++)
            {
                await Assert.ThrowsAsync<IOException>(() => absent.ReadBytes("SerialFlash", 1, default).WaitAsync(Timeout));
            }

            new SimulatedDfuDevice("DFU-TEST", "@Internal Flash /0x08000000/04*08Kg").Attach();
            var device = await DfuDeviceManager.WaitDFU("DFU-TEST", true, new CancellationTokenSource(Timeout).Token);

            await Assert.ThrowsAsync<GulliverDFU.DfuException>(() => device.WriteBytes("Internal Flash", new byte[16 * 1024], default, 24 * 1024));
            await device.Reboot(default);
        }

        [Fact]
        public async Task UnpluggedDeviceIsCleared()
        {
            var standIn = StandIn();
            var cleared = new TaskCompletionSource();
            layer.RaiseClearDevice += () => Task.FromResult(cleared.TrySetResult());
            await SelectAsync(standIn);

            standIn.Dispose();

            await cleared.Task.WaitAsync(Timeout);
            Assert.Null(layer.SelectedDevice);
        }
    }
}
