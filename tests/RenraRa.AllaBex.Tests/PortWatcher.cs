using Microsoft.Extensions.DependencyInjection;
using RenraRa.AllaBex.Devices;
using RenraRa.AllaBex.Devices.Connectors.Usb;
using RenraRa.AllaBex.RwxDevice;
using RenraRa.AllaBex.RwxDevice.Integration.Usb;
using RenraRa.AllaBex.Stubs;

namespace RenraRa.AllaBex.Tests
{
    /// <summary>
    /// The program's USB watcher, registered before <c>AddRwxDevice</c>, with the stand-in's pseudo-terminal as the
    /// port that WMI (Windows-only) would find: <c>CheckPort</c> identifies the device and raises DeviceDiscovered.
    /// </summary>
    public sealed class PortWatcher : UsbWatcherBase
    {
        public PortWatcher(IDeviceFactory deviceFactory) : base(deviceFactory)
        {
        }

        // As App.OnStartup starts the watcher.
        public static PortWatcher Start(IServiceProvider services)
        {
            var watcher = (PortWatcher)services.GetRequiredService<IUsbWatcher>();
            watcher.StartWithDeviceManager(services.GetRequiredService<IRwxMutableDeviceManager>());
            return watcher;
        }

        public Task PlugInAsync(RwxDeviceStandIn standIn) => CheckPort(standIn.PortName);

        protected override void OnStart()
        {
        }

        protected override void OnStop()
        {
        }
    }
}
