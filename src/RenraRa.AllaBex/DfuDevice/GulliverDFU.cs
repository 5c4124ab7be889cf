/*
 * Wraps a USB DFU device as an IBaseRwxDevice, giving serialized read, write, reboot and
 * disconnect operations over its named memory layouts. InitializeAsync attaches a UsbDfuDevice,
 * caches one NamedLayout per alternate setting, hooks its error and progress events and derives
 * State, reading the "Settings" segment when one exists. Each public operation brackets its work
 * with StartOperation and OperationTerminated, which share a one-slot semaphore, CurrentOperation
 * and the device's cancellation token, so one operation runs at a time. Partition and memory-name
 * requests are resolved to absolute addresses through GetLayout and passed to the private
 * ReadBytes and WriteBytes helpers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dfu;
using RenraRa.AllaBex.Devices;
using RenraRa.AllaBex.DfuDevice.Models;
using RenraRa.AllaBex.RwxDevice;
using RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;
using RenraRa.AllaBex.RwxDevice.Model;
using RenraRa.AllaBex.RWxCommon.Extensions;

namespace RenraRa.AllaBex.DfuDevice
{
	public class GulliverDFU : IBaseRwxDevice
	{
		/// <summary>
		/// Stays Idle between operations; OperationTerminated relies on a non-Idle value to know
		/// the semaphore is held and must be released.
		/// </summary>
		public enum Operation
		{
			Idle,
			Disconnecting,
			Read,
			Write,
			Reboot
		}

		public class DfuException : Exception
		{

			public DfuException(string message) : base(message)
			{
			}

			public DfuException(string message, Exception innerException) : base(message, innerException)
			{
			}
		}

		public Operation CurrentOperation { get; private set; } = Operation.Idle;

		readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
		/// <summary>
		/// Acquires the single slot before checking the device, so a caller waits behind any
		/// running operation. If no device is attached or the token is already cancelled, the slot
		/// is given back and the exception propagates. Otherwise the slot stays held until
		/// OperationTerminated, and the token is handed to the device so its transfers observe
		/// cancellation.
		/// </summary>
		async Task StartOperation(Operation operation, CancellationToken cancellationToken)
		{
			await semaphoreSlim.WaitAsync(cancellationToken);

			try
			{
				if (dfu_device == null)
				{
					throw new IOException();
				}

				cancellationToken.ThrowIfCancellationRequested();
			}
			catch
			{
				// the operation does not start: the next one may
				semaphoreSlim.Release();
				throw;
			}

			// Moving CurrentOperation off Idle is what makes the later OperationTerminated release
			// the semaphore, so it happens only once the slot is owned.
			CurrentOperation = operation;

			dfu_device.CancellationToken = cancellationToken;
		}

		/// <summary>
		/// Releases the slot only when an operation is recorded, so a repeated call does nothing.
		/// The device may already be null here after PerformDisconnection, hence the check before
		/// clearing its token.
		/// </summary>
		void OperationTerminated()
		{
			if (CurrentOperation != Operation.Idle)
			{
				CurrentOperation = Operation.Idle;
				if (dfu_device != null)
				{
					dfu_device.CancellationToken = CancellationToken.None;
				}
				semaphoreSlim.Release();
			}
		}

		void OperationException(Exception ex)
		{
			Console.WriteLine(ex);
		}

		public event EventHandler<EventArgs> Connected;
		public event EventHandler<EventArgs> Disconnected;

		public string SerialNumber { get; private set; }

		public string ConnectionType
		{
			get { return "DFU"; }
		}

		public Guid Id { get; internal set; }

		public Uri ConnectionUri { get; internal set; }

		public DeviceStatus State { get; set; }

		public TimeSpan ConnectionTimeout { get; set; }

		public TimeSpan OperationTimeout { get; set; }

		public DeviceType DeviceType
		{
			get { return DeviceType.Gulliver; }
		}

		public bool IsConnected
		{
			// True as soon as a device is attached, even while InitializeAsync is still reading
			// settings; IsConnecting covers that window, including the Connected handlers, because
			// connection_complete is set only after they return.
			get { return dfu_device != null; }
		}

		public bool IsConnecting
		{
			get { return dfu_device != null && !connection_complete; }
		}

		public IReadOnlyDictionary<string, string> ConnectionProperties
		{
			get { return connection_properties; }
		}

		public event EventHandler<Device.ProgressChangedEventArgs> DownloadProgressChanged = (a, b) => { };
		public event EventHandler<Device.ProgressChangedEventArgs> UploadProgressChanged = (a, b) => { };

		readonly Dictionary<string, string> connection_properties = new Dictionary<string, string>();

		private bool init_complete;
		private bool connection_complete;
		private UsbDfuDevice dfu_device;
		private NamedLayout[] layouts;

		public GulliverDFU(string serialNumber, Uri connectionUri)
		{
			SerialNumber = serialNumber;
			ConnectionUri = connectionUri;
		}

		/// <summary>
		/// The wait ends when the device appears, the timeout elapses or the caller cancels,
		/// whichever comes first, because the two tokens are linked.
		/// </summary>
		public async Task WaitForConnectionAsync(TimeSpan timeout, CancellationToken cancellationToken = default)
		{
			using CancellationTokenSource timeoutTokenSource = new CancellationTokenSource(timeout);
			using CancellationTokenSource linkedCTS = CancellationTokenSource.CreateLinkedTokenSource(timeoutTokenSource.Token, cancellationToken);

			await DfuDeviceManager.WaitDFU(SerialNumber, false, linkedCTS.Token);
		}

		public Task WaitForConnectionAsync(CancellationToken cancellationToken = default)
		{
			return DfuDeviceManager.WaitDFU(SerialNumber, false, cancellationToken);
		}

		/// <summary>
		/// Clears the flags, detaches the event handlers and disposes the device, then drops the
		/// cached layouts. Disconnected is raised only when a device was actually attached.
		/// </summary>
		void OnDisconnectionInternal()
		{
			if (dfu_device != null)
			{
				init_complete = connection_complete = false;

				dfu_device.Close();
				dfu_device.DeviceError -= PrintDevError;
				dfu_device.UploadProgressChanged -= PrintUploadProgress;
				dfu_device.DownloadProgressChanged -= PrintDownloadProgress;
				dfu_device.Dispose();
				dfu_device = null;
				layouts = null;

				Disconnected?.Invoke(this, EventArgs.Empty);
			}
		}

		public override string ToString()
		{
			return SerialNumber;
		}

		/// <summary>
		/// Forwards the device's upload progress to this object's UploadProgressChanged with the
		/// original sender and arguments.
		/// </summary>
		void PrintUploadProgress(object obj, Device.ProgressChangedEventArgs e)
		{
			Device dev = (Device)obj;
			uint totalSteps = dev.TotalSteps;
			uint currentStep = dev.CurrentStep;

			UploadProgressChanged?.Invoke(obj, e);
		}

		void PrintDownloadProgress(object obj, Device.ProgressChangedEventArgs e)
		{
			Device dev = (Device)obj;
			uint totalSteps = dev.TotalSteps;
			uint currentStep = dev.CurrentStep;

			DownloadProgressChanged?.Invoke(obj, e);
		}

		static void PrintDevError(object obj, ErrorEventArgs e)
		{
			Console.Error.WriteLine("The DFU dfu_device reported the following error: {0}", e.GetException().Message);
		}

		/// <summary>
		/// Calling again with the already attached device does nothing; a different device while
		/// one is attached is rejected. The device must report Protocol.SeVersion and not be in
		/// application mode.
		/// </summary>
		public async Task InitializeAsync(UsbDfuDevice dfu_device, CancellationToken cancellationToken)
		{
			if (this.dfu_device != dfu_device)
			{
				if (this.dfu_device != null)
				{
					throw new InvalidProgramException("duplicate device with the same SerialNumber is not allowed");
				}

				if (dfu_device.DfuDescriptor.DfuVersion != Protocol.SeVersion || dfu_device.InAppMode())
				{
					throw new InvalidOperationException("incompatible DFU device");
				}

				// One layout per alternate setting, indexed by setting number, so an index found
				// here is the alt setting later used by WriteBytes. If several layouts are named
				// "Settings", the last one wins.
				NamedLayout[] layouts = new NamedLayout[dfu_device.NumberOfAlternateSettings];
				int SettingsBlockIndex = -1;
				for (byte i = 0; i < dfu_device.NumberOfAlternateSettings; i++)
				{
					layouts[i] = dfu_device.GetLayout(i);
					Console.WriteLine("DFU segment " + layouts[i].Name);
					if (layouts[i].Name == "Settings")
						SettingsBlockIndex = i;
				}

				dfu_device.DeviceError += PrintDevError;
				dfu_device.UploadProgressChanged += PrintUploadProgress;
				dfu_device.DownloadProgressChanged += PrintDownloadProgress;

				// The device and layouts must be stored before the Settings read below, because
				// the public ReadBytes goes through StartOperation, which requires an attached
				// device, and looks the segment up in layouts.
				this.dfu_device = dfu_device;
				
				this.layouts = layouts;

				if (SettingsBlockIndex >= 0)
				{
					byte[] deviceInfoSegment = null;
					try
					{
						// Reads the whole Settings segment from its start; a read failure
						// propagates with the device already attached and init_complete still
						// false.
						deviceInfoSegment = await ReadBytes(layouts[SettingsBlockIndex].Name, (uint)layouts[SettingsBlockIndex].Size, cancellationToken);
					}
					catch (Exception)
					{
						Console.WriteLine($"cannot read from Settings segment");
						throw;
					}

					try
					{
						DFUDeviceInfoSegment device_info = new DFUDeviceInfoSegment(deviceInfoSegment);
						State = device_info.DeviceStatus;
					}
					catch (Exception)
					{
						// Settings that cannot be parsed fall back to a bootloader status carrying
						// only the USB serial string.
						State = new DeviceStatus()
						{
							HardwareInfo = new DeviceHardwareInfo() { SerialNumber = dfu_device.SerialString },
							SoftwareInfo = new DeviceSoftwareInfo() { ApplicationType = ApplicationType.Bootloader }
						};
					}
				}
				else
				{
					// A serial string that RWxDeviceId cannot parse marks the device Special,
					// unless it equals "ProductionTool" in any letter case; that name and every
					// parsable serial get a bootloader status with the serial string. Example: if
					// "productiontool" fails parsing, the case-insensitive match still keeps spec
					// false, so Bootloader is used.
					bool spec = false;
					try
					{
						var _ = dfu_device.SerialString.RWxDeviceId();
					}
					catch (Exception)
					{
						if (!string.Equals(dfu_device.SerialString, "ProductionTool", StringComparison.InvariantCultureIgnoreCase))
						{
							spec = true;
							State = new DeviceStatus()
							{
								SoftwareInfo = new DeviceSoftwareInfo() { ApplicationType = ApplicationType.Special }
							};
						}
					}

					if (!spec)
					{
						State = new DeviceStatus()
						{
							HardwareInfo = new DeviceHardwareInfo() { SerialNumber = dfu_device.SerialString },
							SoftwareInfo = new DeviceSoftwareInfo() { ApplicationType = ApplicationType.Bootloader }
						};
					}
				}

				init_complete = true;

				// Connected fires before connection_complete is set, so handlers still see
				// IsConnecting as true.
				Connected?.Invoke(this, EventArgs.Empty);
				connection_complete = true;
			}
		}

		/// <summary>
		/// Reads size bytes at an absolute address without cancellation and expects one segment
		/// back; more than one throws here, and Single also throws if none came back. Callers hold
		/// the operation slot.
		/// </summary>
		byte[] ReadBytes(uint pos, uint size)
		{
			var mem = new RawMemory();
			dfu_device.UploadFirmwareRange(mem, pos, size, CancellationToken.None);

			if (mem.Segments.Count() > 1)
			{
				throw new InvalidProgramException("unexpected outcome");
			}

			return mem.Segments.Single().Data;
		}

		/// <summary>
		/// Picks the first layout whose Contains accepts the whole range and downloads a
		/// one-segment image to that layout's alternate setting. Example: 16 bytes at a pos inside
		/// layout 2 give a FileContent whose ImagesByAltSetting has key 2.
		/// </summary>
		void WriteBytes(uint pos, byte[] imageData)
		{
			for (byte i = 0; i < layouts.Length; i++)
			{
				NamedLayout layout = layouts[i];
				if (layout.Contains(pos, (uint)imageData.Length))
				{
					FileContent file = new FileContent(dfu_device.Info);
					NamedMemory mem = new NamedMemory(layout.Name);
					mem.Segments.Add(new Segment(pos, imageData));
					file.ImagesByAltSetting.Add(i, mem);
					dfu_device.DownloadFirmware(file, CancellationToken.None);
					return;
				}
			}
			throw new DfuException($"dfu_device cannot find an exposed memory for {imageData.Length} bytes at 0x{pos:X8}");
		}

		#region IBaseRwxDevice

		/// <summary>
		/// Runs under the operation slot so it cannot tear down the device during a read or write;
		/// with no device attached, StartOperation throws IOException.
		/// </summary>
		public async Task PerformDisconnection()
		{
			await StartOperation(Operation.Disconnecting, CancellationToken.None);
			try
			{
				OnDisconnectionInternal();
			}
			catch (Exception exc)
			{
				OperationException(exc);
				throw;
			}
			finally
			{
				OperationTerminated();
			}
		}

		public async Task<byte[]> ReadBytes(Partition partition, uint size, CancellationToken cancellationToken, uint offset = 0)
		{
			await StartOperation(Operation.Read, cancellationToken);
			try
			{
				// innerOffset is the partition's distance from the layout start, so the address is
				// the partition start plus offset. Example: layout at 0x08000000 and partition at
				// 0x08004000 give innerOffset 0x4000, and offset 0x10 reads from 0x08004010.
				NamedLayout layout = GetLayout(partition, out var _, out var innerOffset);
				return ReadBytes((uint)layout.StartAddress + offset + innerOffset, size);
			}
			catch (Exception exc)
			{
				OperationException(exc);
				throw;
			}
			finally
			{
				OperationTerminated();
			}

		}

		public async Task<byte[]> ReadBytes(string memory, uint size, CancellationToken cancellationToken, uint offset = 0)
		{
			await StartOperation(Operation.Read, cancellationToken);
			try
			{
				NamedLayout layout = GetLayout(memory, out var _);
				// Offset is relative to the start of the named memory; an unknown name throws
				// DfuException, which is logged and rethrown.
				return ReadBytes((uint)layout.StartAddress + offset, size);
			}
			catch (Exception exc)
			{
				OperationException(exc);
				throw;
			}
			finally
			{
				OperationTerminated();
			}
		}

		public async Task WriteBytes(Partition partition, byte[] imageData, CancellationToken cancellationToken, uint offset = 0)
		{
			await StartOperation(Operation.Write, cancellationToken);
			try
			{
				NamedLayout layout = GetLayout(partition, out var _, out var innerOffset);
				WriteBytes((uint)(layout.StartAddress + innerOffset + offset), imageData);
			}
			catch (Exception exc)
			{
				OperationException(exc);
				throw;
			}
			finally
			{
				OperationTerminated();
			}
		}

		public async Task WriteBytes(string memory, byte[] imageData, CancellationToken cancellationToken, uint offset = 0)
		{
			await StartOperation(Operation.Write, cancellationToken);
			try
			{
				NamedLayout layout = GetLayout(memory, out var _);
				WriteBytes((uint)(layout.StartAddress + offset), imageData);
			}
			catch (Exception exc)
			{
				OperationException(exc);
				throw;
			}
			finally
			{
				OperationTerminated();
			}
		}

		public async Task Reboot(CancellationToken cancellationToken)
		{
			Console.WriteLine(dfu_device?.DfuDescriptor.DfuVersion);
			bool rebooted = false;
			await StartOperation(Operation.Reboot, cancellationToken);
			try
			{
				// After returning the device to idle it is told to manifest. A device still open
				// is then polled for 100 milliseconds: a failing status request is taken as the
				// reset, while 100 milliseconds of successful replies leave rebooted false.
				dfu_device.ResetToIdle();
				dfu_device.Manifest();

				if (dfu_device.IsOpen())
				{
					DateTime start = DateTime.Now;
					try
					{
						while (DateTime.Now - start < TimeSpan.FromMilliseconds(100))
						{
							dfu_device.GetStatus();
						}
					}
					catch (Exception)
					{
						// the device reset while its status was polled
						rebooted = true;
					}
				}
				else
				{
					rebooted = true;
				}
			}
			catch (Exception exc)
			{
				rebooted = true;
				OperationException(exc);
				throw;
			}
			finally
			{
				OperationTerminated();
			}

			// Checked after the finally block, so the slot is already free when this exception
			// reaches the caller.
			if (!rebooted)
			{
				throw new InvalidOperationException("device did not reboot");
			}

			// Gives the device time after the reset; cancellation here throws even though the
			// reboot happened.
			await Task.Delay(TimeSpan.FromMilliseconds(100), cancellationToken);
		}

		#endregion

		internal int FailureRetry = 0;

		/// <summary>
		/// The MBR spans the whole SerialFlash memory, from its start to its end address; throws
		/// DfuException if that memory is not exposed.
		/// </summary>
		public MasterBootRecord CreateMBR()
		{
			var layout = GetLayout("SerialFlash", out _);
			return new MasterBootRecord((uint)layout.StartAddress, (uint)layout.EndAddress);
		}

		/// <summary>
		/// Equality is by serialized bytes, so two records match exactly when they serialize
		/// identically.
		/// </summary>
		public static bool IsReleaseMBR(MasterBootRecord mbr)
		{
			MasterBootRecord releaseMBR = DefaultMasterBootRecord.GetReleaseMBR();
			byte[] data = mbr.Serialize();
			byte[] releaseData = releaseMBR.Serialize();
			return data.SequenceEqual(releaseData);

		}

		/// <summary>
		/// Reads the leading 720 bytes of SerialFlash and locates the metadata and image content
		/// partitions. Any failure, including no device or cancellation, yields null instead of an
		/// exception.
		/// </summary>
		public async Task<MasterBootRecord> ReadMBR(CancellationToken cancellationToken)
		{
			try
			{
				byte[] MBRData = await ReadBytes("SerialFlash", 720, cancellationToken);
				if (MBRData != null)
				{
					MasterBootRecord mbr = new MasterBootRecord();
					mbr.Deserialize(MBRData);
					mbr.FindMetadataPartition();
					mbr.FindImageContentPartition();
					return mbr;
				}
			}
			catch (Exception)
			{

			}

			return null;
		}

		/// <summary>
		/// Linear search by exact, case-sensitive name; the first match wins and its index is the
		/// alternate setting number.
		/// </summary>
		private NamedLayout GetLayout(string memory, out byte index)
		{
			for (byte i = 0; i < layouts.Length; i++)
			{
				NamedLayout layout = layouts[i];
				if (layout.Name == memory)
				{
					index = i;
					return layout;
				}
			}
			throw new DfuException("dfu_device does not expose '" + memory + "' memory");
		}

		/// <summary>
		/// Takes the first layout whose Contains accepts the partition's start and size and reports
		/// the partition's offset inside it.
		/// </summary>
		private NamedLayout GetLayout(Partition partition, out byte index, out uint offset)
		{
			for (byte i = 0; i < layouts.Length; i++)
			{
				NamedLayout layout = layouts[i];
				if (layout.Contains(partition.StartAddress, partition.Size))
				{
					offset = partition.StartAddress - (uint)layout.StartAddress;
					index = i;
					return layout;
				}
			}
			throw new DfuException("dfu_device cannot find an exposed memory for '" + partition.Label + "' partition");
		}

		/// <summary>
		/// Drops the index output; like the partition form below, it reads layouts without taking
		/// the operation slot.
		/// </summary>
		public NamedLayout GetLayout(string memory)
		{
			return GetLayout(memory, out _);
		}

		public NamedLayout GetLayout(Partition partition)
		{
			return GetLayout(partition, out _, out _);
		}
	}
}
