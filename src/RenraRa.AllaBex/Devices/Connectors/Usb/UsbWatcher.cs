/*
 * Finds serial-port devices on Windows through WMI, both those present at start and those that
 * appear later, and hands each one's COM port name to the base class for identification. Start
 * first walks the existing 'Ports' entities and then arms a creation-event subscription. Each
 * event or enumerated device goes through CheckDevice, which parses the ID, applies the shared
 * filters, reads the port name from the registry and calls CheckPort.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using System.Management;
using System.Threading.Tasks;
using System.Runtime.Versioning;

namespace RenraRa.AllaBex.Devices.Connectors.Usb;

[SupportedOSPlatform(platformName: "windows")]
public sealed class UsbWatcher : UsbWatcherBase {

    private readonly ManagementEventWatcher _eventWatcher;


    public UsbWatcher(IDeviceFactory deviceFactory)
        : base(deviceFactory: deviceFactory) {
        // WITHIN 1 asks WMI to poll for new Win32_PnPEntity instances about once a second.
        WqlEventQuery query = new WqlEventQuery(queryOrEventClassName: "SELECT * FROM __InstanceCreationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_PnPEntity'");
        _eventWatcher = new ManagementEventWatcher(query: query);
        _eventWatcher.EventArrived += (_, e) => {
            var targetInstance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
            var deviceId       = targetInstance.Properties["PNPDeviceID"].Value.ToString();
            // Each arrival is checked on the thread pool, so several checks, and the events they
            // raise, can run at the same time.
            Task.Run(function: () => CheckDevice(deviceId: deviceId));
        };
    }

    protected override void OnStart() {
        // The event watcher starts only after enumeration ends, whether enumeration completed or
        // faulted; OnStart itself returns without waiting.
        EnumerateDevices().ContinueWith(continuationAction: t => {
            _eventWatcher.Start();
        });
    }
    
    protected override void OnStop() {
        _eventWatcher.Stop();
    }

    

    private async Task EnumerateDevices() {
        using ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope: @"root\CIMV2", queryString: "SELECT DeviceID, PNPDeviceID FROM Win32_PnPEntity WHERE PNPClass = 'Ports'");
        using var devices = searcher.Get();

        foreach (ManagementBaseObject device in devices) {
            string? deviceId = device["DeviceID"]?.ToString();
            await CheckDevice(deviceId: deviceId);
        }
    }
    

    private async Task CheckDevice(string deviceId) {
        if (!UsbDeviceDescriptor.TryParse(pnpDeviceId: deviceId, out UsbDeviceDescriptor descriptor)) {
            return;
        }

        lock (Locker) {
            // A device passes when there are no filters or when at least one filter returns true.
            if (Filters.Count > 0 && Filters.Any(predicate: x => x(arg: descriptor)) is false) {
                return;
            }
        }

        // Reads the PortName value (for example COM3) under HKLM\...\Enum\<device ID>\Device
        // Parameters; a missing key or an empty value skips the device.
        string subKey = $"SYSTEM\\CurrentControlSet\\Enum\\{descriptor.DeviceId}\\Device Parameters";
        if (Registry.LocalMachine.OpenSubKey(name: subKey) is not { } deviceKey) {
            return;
        }

        using (deviceKey) {
            string? portName = (string?)deviceKey.GetValue(name: "PortName");
            if (string.IsNullOrEmpty(value: portName)) {
                return;
            }
            await CheckPort(portName: portName);
        }
    }

    protected override void Dispose(bool disposing) {
        if (disposing is false) {
            return;
        }

        Stop();
        _eventWatcher.Dispose();
        base.Dispose(disposing);
    }
}
