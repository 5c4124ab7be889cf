namespace RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;

/// <summary>
/// A named address range of the flash.
/// </summary>
public class Partition
{
    public Partition(string label, uint startAddress, uint endAddress)
    {
        Label = label;
        StartAddress = startAddress;
        EndAddress = endAddress;
    }

    public string Label { get; }

    public uint StartAddress { get; }

    /// <summary>
    /// Address of the last byte of the partition.
    /// </summary>
    public uint EndAddress { get; }

    public uint Size => EndAddress - StartAddress + 1;
}
