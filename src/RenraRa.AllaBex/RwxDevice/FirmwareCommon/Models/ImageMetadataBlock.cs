                /*
                 * Describes a 128-byte image header whose fields sit at fixed byte offsets, so it
                 * can be marshalled to or from a raw buffer; four 32-bit values fill bytes 0–15
                 * and four 16-bit indices fill bytes 16–23.
                 */
                using System.Runtime.InteropServices;

namespace RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;

[StructLayout(LayoutKind.Explicit, Pack = 1, Size = 128)]
public struct ImageMetadataBlock
{
    [FieldOffset(0)]
    public uint type;
    [FieldOffset(4)]
    public uint package_version;
    [FieldOffset(8)]
    public uint timestamp;
    [FieldOffset(12)]
    public uint num_files;

    // Index of the single file of the image.
    [FieldOffset(16)]
    public ushort index_of_BL2A;
    [FieldOffset(18)]
    public ushort index_of_BL2B;
    [FieldOffset(20)]
    public ushort index_of_OS;
    [FieldOffset(22)]
    public ushort index_of_App;

    
    [FieldOffset(24)]
    [MarshalAs (UnmanagedType.ByValArray, SizeConst = 8)]
    public byte[]? rfu;

    // sha256 hash over the CBOR encoded FileMetadata
    [FieldOffset(32)]
    [MarshalAs (UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[]? FileMetadataVectorHash;

    /// <summary>
    /// Bytes 64–127 end the header, since 64 + 64 = 128 matches the declared Size.
    /// </summary>
    [FieldOffset(64)]
    [MarshalAs (UnmanagedType.ByValArray, SizeConst = 64)]
    public byte[]? EnvironmentSignature;
}
