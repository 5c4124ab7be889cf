// Stand-in for a device in DFU mode on USB (the DfuSe device the DFU library talks to): a serial number and its
// memories, one per alternate setting, named and laid out by their descriptors, over a flash where erased bytes
// read 0xFF, erase works on whole sectors and programming only clears bits. Attached, it is on the bus; its
// manifest resets it, so it leaves the bus.
namespace Dfu
{
    public sealed class SimulatedDfuDevice
    {
        internal static readonly List<SimulatedDfuDevice> Bus = new();

        private readonly Dictionary<ulong, byte[]> sectors = new();

        public SimulatedDfuDevice(string serialNumber, params string[] memories)
        {
            SerialNumber = serialNumber;
            Memories = memories;
            Layouts = memories.Select(m => new NamedLayout(m)).ToArray();
        }

        /// <summary>Raised when the device has manifested and left the bus.</summary>
        public event Action<SimulatedDfuDevice> Manifested;

        public string SerialNumber { get; }
        internal string[] Memories { get; }
        internal NamedLayout[] Layouts { get; }
        internal Identification Info { get; } = new(0x0483, 0xDF11, 0x0200);
        internal bool IsAttached { get { lock (Bus) return Bus.Contains(this); } }

        public void Attach()
        {
            lock (Bus) Bus.Add(this);
        }

        /// <summary>What the memory holds, as the device's own firmware reads it.</summary>
        public byte[] Read(ulong address, int length) => Access(address, length, (sector, offset, data, at) => data[at] = sector[offset], new byte[length]);

        /// <summary>Erases and programs, as the device's own firmware stores its data.</summary>
        public void Store(ulong address, byte[] data)
        {
            lock (sectors)
            {
                foreach (var sector in Layouts.SelectMany(l => l.Sectors).Where(s => s.Start < address + (ulong)data.Length && s.Start + s.Size > address))
                {
                    sectors.Remove(sector.Start);
                }
            }
            Access(address, data.Length, (sector, offset, source, at) => sector[offset] &= source[at], data);
        }

        internal void Erase(byte altSetting, ulong address)
        {
            var sector = Sector(altSetting, address, 2);
            lock (sectors) sectors.Remove(sector.Start);
        }

        internal void Write(byte altSetting, ulong address, byte[] data)
        {
            Sector(altSetting, address, 4);
            Sector(altSetting, address + (ulong)data.Length - 1, 4);
            Access(address, data.Length, (sector, offset, source, at) => sector[offset] &= source[at], data);
        }

        internal byte[] Upload(byte altSetting, ulong address, int length)
        {
            Sector(altSetting, address, 1);
            Sector(altSetting, address + (ulong)length - 1, 1);
            return Read(address, length);
        }

        internal void Manifest()
        {
            lock (Bus) Bus.Remove(this);
            Manifested?.Invoke(this);
        }

        private (ulong Start, ulong Size, int Attributes) Sector(byte altSetting, ulong address, int attribute)
        {
            var layout = Layouts[altSetting];
            var sector = layout.Sectors.FirstOrDefault(s => address >= s.Start && address < s.Start + s.Size);
            if (sector.Size == 0 || (sector.Attributes & attribute) == 0)
            {
                throw new InvalidOperationException($"{layout.Name} does not allow {(attribute == 1 ? "reading" : attribute == 2 ? "erasing" : "writing")} at 0x{address:X8}");
            }
            return sector;
        }

        /// <summary>Visits each byte of the range in its sector, an erased one made when first touched.</summary>
        private byte[] Access(ulong address, int length, Action<byte[], int, byte[], int> visit, byte[] data)
        {
            lock (sectors)
            {
                for (int i = 0; i < length;)
                {
                    ulong at = address + (ulong)i;
                    var (start, size, _) = Layouts.SelectMany(l => l.Sectors).First(s => at >= s.Start && at < s.Start + s.Size);
                    if (!sectors.TryGetValue(start, out var sector))
                    {
                        sectors[start] = sector = Enumerable.Repeat((byte)0xFF, (int)size).ToArray();
                    }
                    for (int offset = (int)(at - start); offset < (int)size && i < length; offset++, i++)
                    {
                        visit(sector, offset, data, i);
                    }
                }
            }
            return data;
        }
    }
}
