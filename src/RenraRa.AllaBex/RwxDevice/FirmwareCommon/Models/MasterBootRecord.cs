using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;

namespace RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;

/// <summary>
/// Partition table of the serial flash, kept in the first 720 bytes of its "MBR" partition.
/// </summary>
/// <remarks>
/// Serialized form: 30 entries of 24 bytes, each a label (16 ASCII bytes, zero padded) then the start
/// and end address (uint, little endian); the entries after the last partition are zero.
/// </remarks>
public class MasterBootRecord
{
    const int RECORD_SIZE = 720;
    const int LABEL_SIZE = 16;
    const int ENTRY_SIZE = LABEL_SIZE + 8;

    const uint MBR_SIZE = 0x10000;
    const uint XIP_SIZE = 0x20000;
    const uint METADATA_SIZE = 0x10000;

    readonly List<Partition> partitions = new List<Partition>();

    public MasterBootRecord()
    {
    }

    /// <summary>
    /// Lays out the flash from <paramref name="startAddress"/> to <paramref name="endAddress"/> (its last byte):
    /// MBR (64 KiB), XIP (two 64 KiB banks), Metadata (64 KiB: the image metadata block and up to 500 file
    /// metadata blocks), Content (the files, up to half the flash) and Backup (the upper half: a copy of
    /// Metadata and Content). Content follows Metadata directly, as file positions count from the metadata.
    /// </summary>
    public MasterBootRecord(uint startAddress, uint endAddress)
    {
        uint xip = startAddress + MBR_SIZE;
        uint metadata = xip + XIP_SIZE;
        uint backup = startAddress + (endAddress - startAddress + 1) / 2;

        partitions.Add(new Partition("MBR", startAddress, xip - 1));
        partitions.Add(new Partition("XIP", xip, metadata - 1));
        partitions.Add(new Partition("Metadata", metadata, metadata + METADATA_SIZE - 1));
        partitions.Add(new Partition("Content", metadata + METADATA_SIZE, backup - 1));
        partitions.Add(new Partition("Backup", backup, endAddress));
    }

    public Partition this[string label] =>
        partitions.Find(p => p.Label == label) ?? throw new KeyNotFoundException($"MBR has no '{label}' partition");

    public Partition FindMetadataPartition() => this["Metadata"];

    public Partition FindImageContentPartition() => this["Content"];

    public Partition FindBackupPartition() => this["Backup"];

    public Partition FindXIPPartition() => this["XIP"];

    public byte[] Serialize()
    {
        byte[] data = new byte[RECORD_SIZE];
        for (int i = 0; i < partitions.Count; i++)
        {
            int offset = i * ENTRY_SIZE;
            Encoding.ASCII.GetBytes(partitions[i].Label, 0, partitions[i].Label.Length, data, offset);
            BinaryPrimitives.WriteUInt32LittleEndian(data.AsSpan(offset + LABEL_SIZE), partitions[i].StartAddress);
            BinaryPrimitives.WriteUInt32LittleEndian(data.AsSpan(offset + LABEL_SIZE + 4), partitions[i].EndAddress);
        }
        return data;
    }

    public void Deserialize(byte[] data)
    {
        partitions.Clear();
        for (int offset = 0; offset < RECORD_SIZE && data[offset] != 0; offset += ENTRY_SIZE)
        {
            partitions.Add(new Partition(
                Encoding.ASCII.GetString(data, offset, LABEL_SIZE).TrimEnd('\0'),
                BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset + LABEL_SIZE)),
                BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset + LABEL_SIZE + 4))));
        }
    }
}
