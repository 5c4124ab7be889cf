/*
 * Wires a USB watcher to a mutable device manager, filters discovery to one vendor and product ID,
 * then starts watching.
 */
using System;

using RenraRa.AllaBex.Devices.Connectors.Usb;

namespace RenraRa.AllaBex.RwxDevice.Integration.Usb;

public static class UsbWatcherExtensions
{
	public static void StartWithDeviceManager(this IUsbWatcher usbWatcher, IRwxMutableDeviceManager deviceManager)
	{
		usbWatcher.DeviceDiscovered += (s, e) =>
		{
			IRwxDevice device = e.Device as IRwxDevice;
			// A device the manager rejects is disposed here, since the manager does not keep it.
			if (!deviceManager.Add(device))
			{
				(device as IDisposable).Dispose();
			}
		};

		usbWatcher.AddFilter(x => x.VendorId == 1155 && x.ProductId == 22336);
		usbWatcher.Start();
	}
}
