using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dfu;
using RenraRa.AllaBex.RwxDevice;

namespace RenraRa.AllaBex.DfuDevice
{
	/// <summary>
	/// The devices in DFU mode on USB by serial number: each one the DFU library finds becomes an initialised
	/// <see cref="GulliverDFU"/>, and is let go when it has left the bus.
	/// </summary>
	public static class DfuDeviceManager
	{
		static readonly TimeSpan ProbeInterval = TimeSpan.FromMilliseconds(100);
		static readonly SemaphoreSlim probeLock = new SemaphoreSlim(1, 1);

		public static ConcurrentDictionary<string, GulliverDFU> KnownDevices { get; } = new ConcurrentDictionary<string, GulliverDFU>();

		public static event EventHandler<DeviceEventArgs> DeviceConnected;
		public static event EventHandler<DeviceEventArgs> DeviceDisconnected;

		/// <summary>
		/// Probes the bus in the background until the source is cancelled.
		/// </summary>
		public static void EnableProbe(CancellationTokenSource cancellationTokenSource)
		{
			CancellationToken token = cancellationTokenSource.Token;
			Task.Run(async () =>
			{
				while (!token.IsCancellationRequested)
				{
					await Probe(token);
					await Task.Delay(ProbeInterval, token);
				}
			}, token);
		}

		/// <summary>
		/// Waits for the device with this serial number in DFU mode.
		/// </summary>
		/// <param name="probe">true to probe the bus here as well, where the background probe is not enabled.</param>
		public static async Task<GulliverDFU> WaitDFU(string serialNumber, bool probe, CancellationToken cancellationToken)
		{
			while (true)
			{
				if (probe)
				{
					await Probe(cancellationToken);
				}

				if (KnownDevices.TryGetValue(serialNumber, out GulliverDFU device) && device.IsConnected && !device.IsConnecting)
				{
					return device;
				}

				await Task.Delay(ProbeInterval, cancellationToken);
			}
		}

		static async Task Probe(CancellationToken cancellationToken)
		{
			await probeLock.WaitAsync(cancellationToken);
			try
			{
				string[] found = UsbDfuDevice.Find();

				foreach (var pair in KnownDevices.Where(pair => !found.Contains(pair.Key)))
				{
					KnownDevices.TryRemove(pair.Key, out _);
					await pair.Value.PerformDisconnection();
					DeviceDisconnected?.Invoke(null, new DeviceEventArgs(pair.Value));
				}

				foreach (string serialNumber in found.Where(serial => !KnownDevices.ContainsKey(serial)))
				{
					UsbDfuDevice dfu_device = null;
					try
					{
						dfu_device = UsbDfuDevice.Open(serialNumber);
						GulliverDFU device = new GulliverDFU(serialNumber, new Uri("dfu://" + serialNumber));
						await device.InitializeAsync(dfu_device, cancellationToken);
						device.Id = device.State?.HardwareInfo?.DeviceId ?? Guid.Empty;

						KnownDevices[serialNumber] = device;
						DeviceConnected?.Invoke(null, new DeviceEventArgs(device));
					}
					catch (Exception ex)
					{
						dfu_device?.Dispose();
						Console.WriteLine($"DFU device {serialNumber} not usable: {ex.Message}");
					}
				}
			}
			finally
			{
				probeLock.Release();
			}
		}
	}
}
