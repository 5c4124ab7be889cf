/*
 * Builds and checks a 5-byte frame header made of a message id, a 24-bit big-endian payload length
 * and a checksum byte. The checksum makes all five bytes sum to zero modulo 256. GenerateHeader
 * takes the id from a counter shared by every instance and masks it to IdMask. TryGetMessageLength
 * decodes the length only after the checksum passes.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using RenraRa.AllaBex.Messaging.Channels;

namespace RenraRa.AllaBex.Devices.Infrastructure;

[UnsupportedOSPlatform("browser")]
public sealed class CommonHeaderProcessor : IHeaderProcessor
{
    /// <summary>
    /// Static, so ids keep rising across all processor instances rather than restarting per
    /// instance.
    /// </summary>
    private static int identity;

    /// <summary>
    /// The default mask keeps the low six bits, leaving the top two bits of the first byte free for
    /// message flags.
    /// </summary>
    public CommonHeaderProcessor(int idMask = 0b00111111)
    {
        IdMask = idMask;
    }

    public int HeaderLength => 5;

    public int IdMask { get; }

    public byte[] GenerateHeader(byte[] message, int flags = 0)
    {
        int length = message.Length;
        var header = new byte[]
        {
            NextId(),
            (byte)(length >> 16),
            (byte)(length >> 8),
            (byte)length,
            0x00 // placeholder for checksum
        };

        // The checksum is computed over bytes 0 to 3 while byte 4 is still zero. Example: id 1 and
        // length 300 give bytes 01 00 01 2C, which sum to 46, so the checksum is 210.
        header[4] = Checksum(header);

        return header;
    }

    [DebuggerStepThrough]
    [MethodImpl(MethodImplOptions.AggressiveInlining|MethodImplOptions.AggressiveOptimization)]
    public static byte Checksum(byte[] header) => (byte)-(header[0] + header[1] + header[2] + header[3]);
    

    [DebuggerStepThrough]
    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    public static bool IsChecksumValid(byte[] header) => Checksum(header) == header[4];

    private byte NextId()
    {
        // Interlocked gives concurrent callers distinct counter values, and the int wraps on
        // overflow instead of throwing. With the default mask, counter 64 yields id 0 and 65
        // yields id 1.
        int result = Interlocked.Increment(ref identity);

        // limit to IdMask bits
        return (byte)(result & IdMask);
    }

    [DebuggerStepThrough]
    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    public bool TryGetMessageLength(byte[] header, out int length)
    {
        bool result = IsChecksumValid(header);
        if (result)
        {
            // Reverses the three-byte encoding, so 00 01 2C gives 300; the largest length that can
            // be represented is 16,777,215.
            length = (header[1] << 16) | (header[2] << 8) | header[3];
            return result;
        }

        length = 0;
        return result;
    }
}
