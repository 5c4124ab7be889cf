// Stands in for the outside USB DFU library's memory types (namespace Dfu): the layout a DfuSe device gives each
// alternate setting in its string descriptor, the memory of a download, and the protocol version. The memory
// content is the product's own Segment (RwxDevice.FirmwareCommon.Models), which the library takes as it comes.
using System.Globalization;
using System.Text.RegularExpressions;

namespace Dfu
{
    public static class Protocol
    {
        /// <summary>DFU 1.1a: DFU with ST's DfuSe extensions (set address, erase).</summary>
        public const ushort SeVersion = 0x011A;
    }

    /// <summary>The vendor, product and version a DFU file is made for.</summary>
    public sealed record Identification(ushort VendorId, ushort ProductId, ushort ProductVersion);

    /// <summary>A memory of the device from its descriptor "@Name /0xADDRESS/N*SIZE[B|K|M]attr,...".</summary>
    public sealed class NamedLayout
    {
        public NamedLayout(string descriptor)
        {
            var parts = descriptor.TrimStart('@').Split('/');
            Name = parts[0].Trim();
            StartAddress = ulong.Parse(parts[1].Trim()[2..], NumberStyles.HexNumber);
            ulong address = StartAddress;
            foreach (Match group in Regex.Matches(parts[2], @"(\d+)\*(\d+)([ BKM])([a-g])"))
            {
                ulong size = ulong.Parse(group.Groups[2].Value) << (group.Groups[3].Value == "K" ? 10 : group.Groups[3].Value == "M" ? 20 : 0);
                for (int i = 0; i < int.Parse(group.Groups[1].Value); i++, address += size)
                {
                    // attributes a..g: bit 0 readable, bit 1 erasable, bit 2 writeable
                    Sectors.Add((address, size, group.Groups[4].Value[0] - 'a' + 1));
                }
            }
        }

        public string Name { get; }
        public ulong StartAddress { get; }
        public ulong Size => Sectors.Aggregate(0UL, (sum, sector) => sum + sector.Size);
        public ulong EndAddress => StartAddress + Size - 1;

        internal List<(ulong Start, ulong Size, int Attributes)> Sectors { get; } = new();

        public bool Contains(ulong address, ulong size) => address >= StartAddress && size > 0 && address + size - 1 <= EndAddress;
    }

    /// <summary>The content to download into one memory: Segments with StartAddress and Data.</summary>
    public sealed class NamedMemory
    {
        public NamedMemory(string name) => Name = name;

        public string Name { get; }
        public List<object> Segments { get; } = new();
    }

    /// <summary>A DfuSe file: an image per alternate setting, for one kind of device.</summary>
    public sealed class FileContent
    {
        public FileContent(Identification info) => Info = info;

        public Identification Info { get; }
        public Dictionary<byte, NamedMemory> ImagesByAltSetting { get; } = new();
    }
}
