namespace RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;

/// <summary>
/// Contiguous memory content starting at an address.
/// </summary>
public class Segment
{
    public Segment(ulong startAddress, byte[] data)
    {
        StartAddress = startAddress;
        Data = data;
    }

    public ulong StartAddress { get; }

    public byte[] Data { get; }

    /// <summary>
    /// Address of the last byte of the segment.
    /// </summary>
    public ulong EndAddress => StartAddress + (ulong)Data.Length - 1;

    public bool ContainsAddress(ulong address)
    {
        return address >= StartAddress && address <= EndAddress;
    }
}
