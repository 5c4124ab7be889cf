                using System.Runtime.InteropServices;

namespace RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;

/// <summary>
/// Pack = 1 leaves no padding. The fields fill exactly 128 bytes, with filename at 32–62,
/// always_zero at 63 and the two hashes at 64 and 96, so reordering or resizing any field shifts
/// the layout.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 128)]
public struct FileMetadata
{
    public uint type;

    public ushort version;
    public ushort flash_pos;

    public uint flash_size;

    public uint real_file_size;


    public byte attributes;

    public byte key_index;
    
    public byte encryption_mode;

    public byte sub_sector_offset;
    
    public uint Mixed;

    /// <summary>
    /// 64bit nonce
    /// </summary>
    public ulong Nonce;
    
    [MarshalAs (UnmanagedType.ByValArray, SizeConst = 31)]
    public byte[] filename;


    public byte always_zero;


    // sha256 hash over plaintext up to bin_file_size
    [MarshalAs (UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[] plaintext_sha256;
    // plains sha256 hash or GCM_tag over the encrypted file up to encyrpted_file_size
    [MarshalAs (UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[] ciphertext_sha256_or_gcm_tag;

   
}
