// Stands in for the outside USB DFU library (namespace Dfu): a DfuSe host over the devices of
// SimulatedDfuDevice in place of USB. It reads each alternate setting's layout from its descriptor; a download
// erases every sector it touches, then writes block by block; an upload reads block by block; each block or erase
// is a step of the progress it reports (the share of steps done, 0 to 1); the manifest makes the device leave DFU.
using System.Collections;

namespace Dfu
{
    public abstract class Device : IDisposable
    {
        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(double progressPercentage) => ProgressPercentage = progressPercentage;

            /// <summary>The share of the steps done, 0 to 1.</summary>
            public double ProgressPercentage { get; }
        }

        public event EventHandler<ProgressChangedEventArgs> UploadProgressChanged;
        public event EventHandler<ProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<ErrorEventArgs> DeviceError;

        public uint TotalSteps { get; private set; }
        public uint CurrentStep { get; private set; }
        public CancellationToken CancellationToken { get; set; }

        protected void Begin(int totalSteps)
        {
            TotalSteps = (uint)totalSteps;
            CurrentStep = 0;
        }

        protected void Step(bool upload, CancellationToken cancellationToken)
        {
            CurrentStep++;
            (upload ? UploadProgressChanged : DownloadProgressChanged)?.Invoke(this, new ProgressChangedEventArgs((double)CurrentStep / TotalSteps));
            CancellationToken.ThrowIfCancellationRequested();
            cancellationToken.ThrowIfCancellationRequested();
        }

        protected void OnDeviceError(Exception error) => DeviceError?.Invoke(this, new ErrorEventArgs(error));

        public abstract void Dispose();
    }

    public sealed class UsbDfuDevice : Device
    {
        private const int TransferSize = 2048;
        private readonly SimulatedDfuDevice device;
        private bool open = true;

        private UsbDfuDevice(SimulatedDfuDevice device) => this.device = device;

        /// <summary>Where the DFU files to download are kept.</summary>
        public static string DownloadPath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dfu");

        /// <summary>The serial numbers of the DFU devices on the bus.</summary>
        public static string[] Find()
        {
            lock (SimulatedDfuDevice.Bus) return SimulatedDfuDevice.Bus.Select(d => d.SerialNumber).ToArray();
        }

        public static UsbDfuDevice Open(string serialString)
        {
            lock (SimulatedDfuDevice.Bus) return new UsbDfuDevice(SimulatedDfuDevice.Bus.Single(d => d.SerialNumber == serialString));
        }

        public string SerialString => device.SerialNumber;
        public Identification Info => device.Info;
        public (ushort DfuVersion, int TransferSize) DfuDescriptor => (Protocol.SeVersion, TransferSize);
        public byte NumberOfAlternateSettings => (byte)device.Memories.Length;

        public NamedLayout GetLayout(byte altSetting) => new NamedLayout(Control(() => device.Memories[altSetting]));

        /// <summary>A device in its application shows only the DFU runtime interface, without memories.</summary>
        public bool InAppMode() => NumberOfAlternateSettings == 0;

        public bool IsOpen() => open && device.IsAttached;

        public void GetStatus() => Control(() => 0);

        public void ResetToIdle() => GetStatus();

        public void Manifest()
        {
            Control(() => { device.Manifest(); return 0; });
            open = false;
        }

        public void DownloadFirmware(FileContent file, CancellationToken cancellationToken)
        {
            if (file.Info != Info)
            {
                throw new ArgumentException("The file is made for another device", nameof(file));
            }
            if (file.ImagesByAltSetting.Any(image => GetLayout(image.Key).Name != image.Value.Name))
            {
                throw new ArgumentException("An image names another memory than its alternate setting's", nameof(file));
            }

            var segments = file.ImagesByAltSetting.SelectMany(image => image.Value.Segments.Cast<dynamic>()
                .Select(s => (Alt: image.Key, Address: (ulong)s.StartAddress, Data: (byte[])s.Data))).ToList();
            var erase = segments.SelectMany(s => GetLayout(s.Alt).Sectors
                .Where(sector => sector.Start < s.Address + (ulong)s.Data.Length && sector.Start + sector.Size > s.Address)
                .Select(sector => (s.Alt, sector.Start))).Distinct().ToList();

            Begin(erase.Count + segments.Sum(s => (s.Data.Length + TransferSize - 1) / TransferSize));
            foreach (var (alt, start) in erase)
            {
                Control(() => { device.Erase(alt, start); return 0; });
                Step(false, cancellationToken);
            }
            foreach (var (alt, address, data) in segments)
            {
                for (int offset = 0; offset < data.Length; offset += TransferSize)
                {
                    var block = data[offset..Math.Min(offset + TransferSize, data.Length)];
                    Control(() => { device.Write(alt, address + (ulong)offset, block); return 0; });
                    Step(false, cancellationToken);
                }
            }
        }

        /// <summary>Reads the range into memory (a RawMemory) as one new segment.</summary>
        public void UploadFirmwareRange(dynamic memory, uint address, uint size, CancellationToken cancellationToken)
        {
            byte alt = (byte)Enumerable.Range(0, NumberOfAlternateSettings).First(i => GetLayout((byte)i).Contains(address, size));
            var data = new byte[size];

            Begin(((int)size + TransferSize - 1) / TransferSize);
            for (int offset = 0; offset < size; offset += TransferSize)
            {
                Control(() => device.Upload(alt, address + (ulong)offset, Math.Min(TransferSize, (int)size - offset))).CopyTo(data, offset);
                Step(true, cancellationToken);
            }

            object segments = memory.Segments;
            ((IList)segments).Add(Activator.CreateInstance(segments.GetType().GetGenericArguments()[0], (ulong)address, data));
        }

        public void Close() => open = false;

        public override void Dispose() => Close();

        /// <summary>A control transfer: fails with IOException when the device is gone or reports an error.</summary>
        private T Control<T>(Func<T> transfer)
        {
            if (!IsOpen())
            {
                throw new IOException($"DFU device {SerialString} is not on the bus");
            }

            try
            {
                return transfer();
            }
            catch (InvalidOperationException error)
            {
                OnDeviceError(error);
                throw new IOException(error.Message, error);
            }
        }
    }
}
