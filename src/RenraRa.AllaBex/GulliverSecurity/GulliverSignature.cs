/*
 * Validates firmware images whose first words form an interrupt vector table and writes them to an
 * output stream, signing the image types that need it. sign_executable checks the vector entries
 * against the fixed RAM and flash ranges below and fills the header length word in the caller's
 * array. It then uses the tag's upper 16 bits to choose between copying the image padded to 4
 * bytes and appending an ECDSA signature over its SHA-256 hash, made with a key from
 * LocalAsymmetricKeyService. repair_bootable removes a 0x2000-byte run of zeros before the first
 * code word, and GetBootloaderLevel1 returns an embedded stage-1 binary zero-padded to exactly
 * that size.
 */
using RenraRa.AllaBex.GulliverSecurity.Signature;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace RenraRa.AllaBex.GulliverSecurity;

public class GulliverSignature
{
    static readonly uint file_size_limit = 0x01000000; // 16MB

    /// <summary>
    /// Inclusive address interval where Stop is the last valid address, so MemoryRange(0x08004000,
    /// 0x001fc000) covers 0x08004000..0x081FFFFF.
    /// </summary>
    public class MemoryRange
    {
        public readonly uint Start;
        public readonly uint Stop;
        public MemoryRange(uint from, uint size)
        {
            // Size 0 is rejected first because Stop would otherwise be from - 1 and the range
            // would be inverted.
            if (size == 0)
                throw new ArgumentOutOfRangeException("size cannot be 0");
            this.Start = from;
            this.Stop = from + size - 1;
            // A from + size that wraps past 0xFFFFFFFF leaves Stop below Start; e.g. from
            // 0xFFFFFFF0 with size 0x20 gives Stop 0x0F and throws.
            if (Stop < Start)
                throw new ArgumentOutOfRangeException("from + size must be lower then 0xffffffff");
        }

        public bool check(uint address)
        {
            return address >= Start && address <= Stop;
        }
    }

    static readonly MemoryRange bl1_flash = new MemoryRange(0x08000000, 0x00004000);
    /// <summary>
    /// Starts right after the 0x4000-byte bl1_flash region, so a vector pointing into the first 16
    /// KB fails IsValidFlashAddress.
    /// </summary>
    static readonly MemoryRange flash = new MemoryRange(0x08004000, 0x001fc000);
    static readonly MemoryRange DTCM = new MemoryRange(0x20000000, 0x0020000);
    static readonly MemoryRange ram1 = new MemoryRange(0x24000000, 0x00100000);
    static readonly MemoryRange ram2 = new MemoryRange(0x38000000, 0x00010000);

    static bool IsValidFlashAddress_BL1(uint address)
    {
        return bl1_flash.check(address);
    }

    static bool IsValidFlashAddress(uint address)
    {
        return flash.check(address);
    }

    static bool IsValidRAMAddress(uint address)
    {
        return DTCM.check(address) || ram1.check(address) || ram2.check(address);
    }

    /// <summary>
    /// Only the upper 16 bits of the word at 0x24 select the image type; sign_executable ignores
    /// the lower half.
    /// </summary>
    const uint tag_mask                            = 0xFFFF0000;
    const uint IMAGET_TAG_PRODUCTION_TOOL          = 0xF1C10000;
    const uint IMAGET_TAG_SECURE_INSTALLER         = 0xF1C20000;
    const uint IMAGET_TAG_BOOTLOADER_S1            = 0xF1C30000;
    const uint IMAGET_TAG_BOOTLOADER_S2            = 0xF1C40000;
    const uint IMAGET_TAG_RTOS                     = 0xF1C50000;
    const uint IMAGET_TAG_MONOLITH_TAG             = 0xF1C60000;
    const uint IMAGET_TAG_APPLICATION_TAG          = 0xF1C70000;

    const int BL1_RESERVED_SPACE = 0x2000;
    const int KEYS_RESERVED_SPACE = 0x2000;
    const uint BL2_MAX_SIZE = 0xE000;

    /// <summary>
    /// Returns a new array and leaves the input unchanged; it succeeds only when the first code
    /// word lies between 0x2004 and 0x23FC and the 0x2000 bytes before it are zero.
    /// </summary>
    public static byte[] repair_bootable(byte[] original_file)
    {
        // find the first word after the vector table that is neither 0 nor a flash address
        int gap = 0x40;
        // The window ends at 0x23FC, so an input shorter than 0x2400 bytes can fail inside
        // BitConverter before a match is found.
        for (; gap < BL1_RESERVED_SPACE + 0x400; gap += 4)
        {
            uint addr = BitConverter.ToUInt32(original_file, gap);
            if (addr != 0 && !IsValidFlashAddress(addr))
                break;
        }

        if (gap >= BL1_RESERVED_SPACE + 0x400)
            throw new ArgumentException("invalid image ISR");

        // BL1 is 8k, BL2 starts at 8k+
        int offset = gap - BL1_RESERVED_SPACE;
        // offset is where the removed run begins; e.g. gap 0x2100 gives offset 0x100, so bytes
        // 0x100..0x20FF must be zero, while a gap at or below 0x2000 ends in
        // NotSupportedException.
        if (offset > 0)
        {
            if (offset > 0x400)
                throw new ArgumentException("invalid image ISR");

            for (int loop = offset; loop < gap; loop += 4)
            {
                if (original_file[loop] != 0 || original_file[loop + 1] != 0 ||
                    original_file[loop + 2] != 0 || original_file[loop + 3] != 0)
                    throw new ArgumentException("invalid image ISR");
            }

            // The result is 0x2000 bytes shorter, rounded up to a multiple of 4; a 0x3001-byte
            // input yields 0x1004 bytes, with the last three left zero by the allocation.
            byte[] current = new byte[((original_file.Length - BL1_RESERVED_SPACE) + 3) & ~3];
            Array.Copy(original_file, 0, current, 0, offset);
            // Bytes from gap onward move down to offset, closing the zero run.
            Array.Copy(original_file, gap, current, offset, original_file.Length - gap);

            return current;
        }

        throw new NotSupportedException();
    }


    public static byte[] GetEmbeddedFile(string name)
    {
        var assembly = Assembly.GetExecutingAssembly();

        // Resources are looked up under the fixed SignatureTest.Resources. prefix; when one is
        // missing, the exception lists every resource name in the assembly.
        using (Stream? stream = assembly.GetManifestResourceStream("SignatureTest.Resources." + name))
        {
            if (stream == null)
                throw new FileNotFoundException($"embedded file SignatureTest.Resources.{name} missing. embedded files: {{{string.Join(", ", assembly.GetManifestResourceNames())}}}");

            // MemoryStream.ToArray returns the whole buffer regardless of position, while other
            // streams are copied from where they stand.
            if (stream is MemoryStream ms)
                return ms.ToArray();

            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }

    public static byte[] GetBootloaderLevel1()
    {
        byte[] bootloader_l1 = GetEmbeddedFile("BL_Stage1.bin");
        if (bootloader_l1.Length > BL1_RESERVED_SPACE)
            throw new InvalidDataException($"BL_Stage1.bin is too long ({bootloader_l1.Length} bytes)");

        // Shorter binaries are zero-padded, so the result is always exactly 0x2000 bytes.
        if (bootloader_l1.Length < BL1_RESERVED_SPACE)
            Array.Resize(ref bootloader_l1, BL1_RESERVED_SPACE);

        return bootloader_l1;
    }

    /// <summary>
    /// The key must already exist in the local software key store and is fetched even for types
    /// written unsigned; original_file is modified in place when its length word is filled in.
    /// </summary>
    public static void sign_executable(KeyLocator key_id, Stream output, byte[] original_file)
    {
        {
            var key_service = IAsymmetricKeyService.KeyServicefactory<LocalAsymmetricKeyService>();

            var key = key_service.GetKey(key_id);
            if (key == null)
                throw new InvalidOperationException($"key {key_id} not installed");
            
            // Accepts 1024 bytes up to 16 MiB; the 1024-byte floor keeps every header read below
            // 0x40 in bounds.
            if (original_file.Length > file_size_limit)
                throw new ArgumentOutOfRangeException("input file too large");
            if (original_file.Length < 1024)
                throw new ArgumentOutOfRangeException("input file too small");

            // initial stack pointer (RAM)
            if (!IsValidRAMAddress(BitConverter.ToUInt32(original_file, 0x0)))
                throw new ArgumentOutOfRangeException("image is not bootable");
            // Reset:      0x08000004
            if (!IsValidFlashAddress(BitConverter.ToUInt32(original_file, 0x4)))
                throw new ArgumentOutOfRangeException("image is not bootable");
            // NMI:        0x08000008
            if (!IsValidFlashAddress(BitConverter.ToUInt32(original_file, 0x8)))
                throw new ArgumentOutOfRangeException("image is not bootable");
            // HardFault:  0x0800000C
            if (!IsValidFlashAddress(BitConverter.ToUInt32(original_file, 0xc)))
                throw new ArgumentOutOfRangeException("image is not bootable");
            // Mem Fault:  0x08000010
            if (!IsValidFlashAddress(BitConverter.ToUInt32(original_file, 0x10)))
                throw new ArgumentOutOfRangeException("image is not bootable");
            // Bus Fault:  0x08000014
            if (!IsValidFlashAddress(BitConverter.ToUInt32(original_file, 0x14)))
                throw new ArgumentOutOfRangeException("image is not bootable");
            // Usage Fault:0x08000018
            if (!IsValidFlashAddress(BitConverter.ToUInt32(original_file, 0x18)))
                throw new ArgumentOutOfRangeException("image is not bootable");
            // reserved:   0x0800001C
            if (BitConverter.ToUInt32(original_file, 0x1c) != 0)
                throw new ArgumentOutOfRangeException("image is not bootable");

            // ### header fields at 0x20..0x28 (up to 0x40 can be used)
            //             0x0800002C
            if (!IsValidFlashAddress(BitConverter.ToUInt32(original_file, 0x2c)))
                throw new ArgumentOutOfRangeException("image is not bootable");
            //             0x08000030
            if (!IsValidFlashAddress(BitConverter.ToUInt32(original_file, 0x30)))
                throw new ArgumentOutOfRangeException("image is not bootable");
            // reserved:   0x08000034
            if (BitConverter.ToUInt32(original_file, 0x34) != 0)
                throw new ArgumentOutOfRangeException("image is not bootable");
            //             0x08000038
            if (!IsValidFlashAddress(BitConverter.ToUInt32(original_file, 0x38)))
                throw new ArgumentOutOfRangeException("image is not bootable");
            //             0x0800003C
            if (!IsValidFlashAddress(BitConverter.ToUInt32(original_file, 0x3c)))
                throw new ArgumentOutOfRangeException("image is not bootable");

            // header data			0x08000020
            UInt32 length = BitConverter.ToUInt32(original_file, 0x20);
            // Header layout: 0x20 holds the total length, 0x24 the tag and 0x28 a word that must
            // be zero; the length may be 0 or already equal to file size plus 0x40, and any other
            // value is rejected.
            uint image_tag = BitConverter.ToUInt32(original_file, 0x24);
                if (BitConverter.ToUInt32(original_file, 0x28) != 0 || (length != 0 && (length != original_file.Length + 0x40)))
                { // hash is not filled - can be 0
                    throw new ArgumentOutOfRangeException("image is not bootable");
                }

            // For a 0x10000-byte file the word becomes 0x10040; the extra 0x40 equals the 64-byte
            // P-256 signature appended below, and patching happens before hashing so the signature
            // covers it.
            if (length != original_file.Length + 0x40)
            {
                // fill in the image length
                length = (uint)original_file.Length + 0x40;
                Array.Copy(BitConverter.GetBytes(length), 0, original_file, 0x20, 4);
            }

            switch (image_tag & tag_mask)
            {
                // These types are written unsigned, and the length check only passes when output
                // was empty beforehand; output stays open afterwards.
                case IMAGET_TAG_PRODUCTION_TOOL:
                case IMAGET_TAG_SECURE_INSTALLER:
                case IMAGET_TAG_BOOTLOADER_S1:
                    output.Write(original_file);

                    if (output.Length != original_file.Length)
                        throw new ArgumentOutOfRangeException("failed to write to output");

                    // pad the output to a multiple of 4 bytes
                    while ((output.Length & 3) != 0)
                        output.Write(new byte[] { 0 });
                    return;
                case IMAGET_TAG_BOOTLOADER_S2:
                case IMAGET_TAG_RTOS:
                case IMAGET_TAG_MONOLITH_TAG:
                    // The signature follows the patched image directly, giving file length plus 64
                    // bytes, and output is closed so the caller cannot write further.
                    var signature = key.GetFileSignature(original_file);
                    output.Write(original_file);
                    output.Write(signature);
                    output.Close();
                    return;
                case IMAGET_TAG_APPLICATION_TAG:
                    throw new NotImplementedException("image type not supported yet");
                default:
                    throw new ArgumentOutOfRangeException("image is not bootable");
            }
        }
    }
}
