/*
 * Runs firmware operations over DFU on devices found by serial number in
 * DfuDeviceManager.KnownDevices: writing an executable to serial flash, writing a bootloader to
 * internal flash, resetting flash partitions from the release MBR, and reading the metadata
 * partition. The write and reset operations run inside Task.Run. They attach the optional progress
 * handler only while transferring, reboot the device afterwards, and turn cancellation and
 * IOException into plain Exceptions whose message tells an external abort from a timeout.
 * WaitAnyDevice polls both the first window's device manager and the DFU registry until a device
 * is connected and no longer connecting. EnterDFUSingleDevice calls it before and after a
 * reboot-to-DFU command. GeneratePackage builds an image collection from the release MBR.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using RenraRa.AllaBex.Devices;
using RenraRa.AllaBex.GulliverPlatformCommon.Interfaces;
using Dfu;
using RenraRa.AllaBex.RwxDevice;
using RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;
using RenraRa.AllaBex.RwxDevice.FirmwareGeneration;

namespace RenraRa.AllaBex.DfuDevice
{
	public static class BasicDfuOperation
	{
		/// <summary>
		/// Names the environment variable whose value is the folder GeneratePackage copies the
		/// image collection into; when it is unset, no copy is written.
		/// </summary>
		public const string GulliverDeviceImageEnvironmentName = "GulliverDeviceImage";

		/// <summary>
		/// The lookup runs before Task.Run, so an unknown serial throws InvalidProgramException at
		/// call time rather than returning a faulted task. Task.Run gets CancellationToken.None, so
		/// only the device calls observe the token, and the handlers below turn their cancellation
		/// into an Exception.
		/// </summary>
		public static Task WriteExecutable( string SerialNumber, byte[] image, CancellationToken cancellationToken, EventHandler<Device.ProgressChangedEventArgs>? progressEventHandler = null)
		{

            if (DfuDeviceManager.KnownDevices.TryGetValue(SerialNumber, out GulliverDFU device))
            {



				return Task.Run(async () =>
				{
					try
					{
						if (!device.IsConnected)
						{
							throw new InvalidOperationException("Device not connected");
						}

						if (progressEventHandler != null)
						{
							device.DownloadProgressChanged += progressEventHandler;
						}

						try
						{
							await device.WriteBytes("SerialFlash", image, cancellationToken);
						}
						catch (Exception e) when (e is not OperationCanceledException and not IOException)
						{
							// The filter lets cancellation and IO errors reach the outer handlers;
							// any other write failure is wrapped here with the original kept as
							// the inner exception.
							throw new InvalidProgramException("Device not found", e);
						}
						finally
						{
							// Removing the handler in finally means a failed write does not leave
							// the caller subscribed to later progress events.
							if (progressEventHandler != null)
							{
								device.DownloadProgressChanged -= progressEventHandler;
							}
						}

						// Reboot is reached only after WriteBytes completed without throwing.
						await device.Reboot(cancellationToken);
					}
					catch (OperationCanceledException)
					{
						// An OperationCanceledException while the caller's token is not cancelled
						// came from inside the device layer, so it is reported as a timeout.
						if (cancellationToken.IsCancellationRequested)
						{
							throw new Exception("WriteExecutable: aborted externally");
						}

						throw new Exception("WriteExecutable: timeout");
					}
					catch (IOException e)
					{
						throw new Exception("WriteExecutable: USB transfer failed", e);
					}
				}, CancellationToken.None);
			}

			throw new InvalidProgramException("Device not found");
		}

		/// <summary>
		/// Follows the same flow as WriteExecutable, but writes to the "Internal Flash" region
		/// starting at the given offset.
		/// </summary>
		public static Task WriteBootloader( string SerialNumber,byte[] image, uint offset, CancellationToken cancellationToken, EventHandler<Device.ProgressChangedEventArgs>? progressEventHandler = null)
		{

            if (DfuDeviceManager.KnownDevices.TryGetValue(SerialNumber, out GulliverDFU device))
            {



				return Task.Run(async () =>
				{
					try
					{
						if (!device.IsConnected)
						{
							throw new InvalidOperationException("Device not connected");
						}

						if (progressEventHandler != null)
						{
							device.DownloadProgressChanged += progressEventHandler;
						}

						try
						{
							await device.WriteBytes("Internal Flash", image, cancellationToken, offset);
						}
						catch (Exception e) when (e is not OperationCanceledException and not IOException)
						{
							throw new InvalidProgramException("Device not found", e);
						}
						finally
						{
							if (progressEventHandler != null)
							{
								device.DownloadProgressChanged -= progressEventHandler;
							}
						}

						await device.Reboot(cancellationToken);
					}
					catch (OperationCanceledException)
					{
						if (cancellationToken.IsCancellationRequested)
						{
							throw new Exception("WriteBootloader: aborted externally");
						}

						throw new Exception("WriteBootloader: timeout");
					}
					catch (IOException e)
					{
						throw new Exception("WriteBootloader: USB transfer failed", e);
					}
				}, CancellationToken.None);
			}

			throw new InvalidProgramException("Device not found");
		}

		/// <summary>
		/// Unlike the two write methods, there is no IsConnected check, and the handler is removed
		/// in the outer finally, so it covers every write and the reboot.
		/// </summary>
		public static Task ResetFlash(string SerialNumber,byte[] image_data, CancellationToken cancellationToken, EventHandler<Device.ProgressChangedEventArgs>? progressEventHandler = null)
		{

            if (DfuDeviceManager.KnownDevices.TryGetValue(SerialNumber, out GulliverDFU device))
            {



				return Task.Run(async () =>
				{
					try
					{
						if (progressEventHandler != null)
						{
							device.DownloadProgressChanged += progressEventHandler;
						}

						// The release MBR is written first, and the partition lookups below come
						// from this same in-memory record.
						MasterBootRecord default_mbr = DefaultMasterBootRecord.GetReleaseMBR();

						await device.WriteBytes(default_mbr["MBR"], default_mbr.Serialize(), cancellationToken);

						var md = default_mbr.FindMetadataPartition();

						// memory_range is the named region holding the metadata partition; the
						// offsets below are measured from its start.
						NamedLayout memory_range = device.GetLayout(md);

						var backup_partition = default_mbr.FindBackupPartition();

						var xip_partition = default_mbr.FindXIPPartition();

						// Writes one zero byte at the start of the XIP partition and another 64
						// KiB into it.
						await device.WriteBytes(xip_partition, new byte[1], cancellationToken);
						await device.WriteBytes(xip_partition, new byte[1], cancellationToken, 64 * 1024);

						// Offset is partition start minus region start; for example, metadata at
						// 0x10080000 in a region starting at 0x10000000 gives an offset of
						// 0x80000.
						await device.WriteBytes(memory_range.Name, image_data, cancellationToken, md.StartAddress - (uint)memory_range.StartAddress);

						// The same image_data is written again at the backup partition's offset in
						// the same region, so both partitions hold identical copies.
						await device.WriteBytes(memory_range.Name, image_data, cancellationToken, backup_partition.StartAddress - (uint)memory_range.StartAddress);

						await device.Reboot(cancellationToken);
					}
					catch (OperationCanceledException)
					{
						if (cancellationToken.IsCancellationRequested)
						{
							throw new Exception("ResetFlash: aborted externally");
						}

						throw new Exception("ResetFlash: timeout");
					}
					catch (IOException e)
					{
						throw new Exception("ResetFlash: USB transfer failed", e);
					}
					finally
					{
						if (progressEventHandler != null)
						{
							device.DownloadProgressChanged -= progressEventHandler;
						}
					}
				}, CancellationToken.None);
			}

			throw new InvalidProgramException("Device not found");
		}

		/// <summary>
		/// An unknown serial here only logs and returns a completed task, while the write methods
		/// throw in that case.
		/// </summary>
		public static Task ReadFlash(string SerialNumber, CancellationToken cancellationToken)
		{
			if (DfuDeviceManager.KnownDevices.TryGetValue(SerialNumber, out GulliverDFU device))
			{
				return Task.Run(async () =>
				{
					try
					{
						// A null MBR is treated as a device that is closed or not provisioned, and
						// nothing is read.
						MasterBootRecord? mbr = await device.ReadMBR(cancellationToken);

						if (mbr != null)
						{
							Partition md = mbr.FindMetadataPartition();

							Console.Out.WriteLine("reading data");

							await device.ReadBytes(md, md.Size, cancellationToken);
						}
						else
						{
							Console.Out.WriteLine("closed or not provisioned");
						}
					}
					catch (OperationCanceledException)
					{
						if (cancellationToken.IsCancellationRequested)
						{
							throw new Exception("ReadFlash: aborted externally");
						}

						throw new Exception("ReadFlash: timeout");
					}
					catch (IOException e)
					{
						throw new Exception("ReadFlash: USB transfer failed", e);
					}

				});
			}

			Console.Out.WriteLine("no DFU device found");

			return Task.CompletedTask;
		}

		/// <summary>
		/// Two pollers run at once, each checking every millisecond; one watches the window's
		/// device manager and the other watches the DFU registry. Whichever finishes first wins. If
		/// a poller exits because the token was cancelled, its FirstOrDefault can be null.
		/// </summary>
		public static async Task<IBaseRwxDevice?> WaitAnyDevice(CancellationToken token)
		{
			var task_any = Task.Run(async () =>
			{
				while (
					!IApplicationUIInterface.WindowsList.First().Value.DeviceManager.Devices.Any(dev => dev.IsConnected && !dev.IsConnecting)
					&& !token.IsCancellationRequested)
				{
					await Task.Delay(1);
				}

				return (IBaseRwxDevice?)IApplicationUIInterface.WindowsList.First().Value.DeviceManager.Devices.FirstOrDefault(dev => dev.IsConnected && !dev.IsConnecting);
			}, token);

			var task_dfu = Task.Run(async () =>
			{
				while (
					!DfuDeviceManager.KnownDevices.Any(pair => pair.Value.IsConnected && !pair.Value.IsConnecting)
					&& !token.IsCancellationRequested)
				{
					await Task.Delay(1);
				}

				return (IBaseRwxDevice?)DfuDeviceManager.KnownDevices.FirstOrDefault(pair => pair.Value.IsConnected && !pair.Value.IsConnecting).Value;
			}, token);

			var winner = await Task.WhenAny(task_any, task_dfu);

			// Either cancellation or a null winner is reported as OperationCanceledException.
			if (token.IsCancellationRequested || winner.Result == null)
			{
				throw new OperationCanceledException();
			}

			var device = winner.Result;
			// Waits until the chosen device finishes connecting.
			while (!token.IsCancellationRequested && device.IsConnecting)
			{
				await Task.Delay(TimeSpan.FromMilliseconds(1), token);
			}

			// A regular device has its status fetched before it is returned.
			if (device is IRwxDevice rwxDevice)
			{
				await rwxDevice.GetStatusAsync(token);
			}

			return device;
		}

		/// <summary>
		/// Turns a timeout into a token; the source is disposed only after the wait completes.
		/// </summary>
		public static async Task<IBaseRwxDevice?> WaitAnyDevice(TimeSpan timeSpan)
		{
			using CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(timeSpan);
			return await WaitAnyDevice(cancellationTokenSource.Token);
		}

		public static int NumberOfDevices()
		{
			// Adds the connected regular devices to every DFU registry entry, whether or not that
			// entry is connected.
			return IApplicationUIInterface.WindowsList.First().Value.DeviceManager.Devices.Count(dev => dev.IsConnected) + DfuDeviceManager.KnownDevices.Count;
		}

		/// <summary>
		/// Returns a device only if it reconnects with ConnectionType "DFU"; otherwise it logs the
		/// reason and returns null.
		/// </summary>
		public static async Task<IBaseRwxDevice?> EnterDFUSingleDevice(CancellationToken token = default)
		{
			var device = await WaitAnyDevice(token);

			if (device == null)
			{
				throw new OperationCanceledException();
			}

			if (device is IRwxDevice rwxDevice && rwxDevice.IsConnected && !rwxDevice.IsConnecting)
			{
				Console.WriteLine("send reboot to dfu command");

				await rwxDevice.RebootExtendedDFUAsync(token);

				// Waits for the device to drop off the bus after the reboot command, so the next
				// wait does not pick up the same pre-reboot device.
				while (rwxDevice.IsConnected && !token.IsCancellationRequested)
				{
					await Task.Delay(1, token);
				}
			}


			// The second wait takes whichever device connects next; if that is still a regular
			// IRwxDevice, the reboot did not switch it to DFU.
			device = await WaitAnyDevice(token);

			if (device == null)
			{
				throw new OperationCanceledException();
			}

			if (device is IRwxDevice)
			{
				Console.WriteLine("device did not reconnect in DFU mode");
				return null;
			}



			if (device is IBaseRwxDevice softDevice)
			{

				//stratagem to discriminate between devices in DFU and that are not


				if (softDevice.ConnectionType == "DFU")
				{
					return softDevice;
				}

				Console.WriteLine("TypeConnection is not dfu: " + softDevice.ConnectionType);
			}

			return null;
		}

		public static async Task GeneratePackage()
		{

            // The download folder is created if it is missing, so Generator can write into it.
            var download_path = UsbDfuDevice.DownloadPath;


			if (!Directory.Exists(download_path))
			{
				Directory.CreateDirectory(download_path);
			}

			try
			{
				var images = Generator.GenerateImage(download_path, DefaultMasterBootRecord.GetReleaseMBR());

				if (images != null)
				{
					// The copy is made only when the environment variable is set; otherwise the
					// images stay in the download folder.
					if (Environment.GetEnvironmentVariable(GulliverDeviceImageEnvironmentName) is string image_path)
					{

						await File.WriteAllBytesAsync(Path.Combine(image_path, "rw5_image_collection.bin"), images);
					}
				}
			}
			catch (Exception e)
			{
				// Logs the message, then rethrows with a bare throw so the original stack trace is
				// kept.
				Console.WriteLine($"exception: " + e.Message);
				throw;
			}
		}
	}
}
