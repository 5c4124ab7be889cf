/*
 * Converts big-endian byte arrays to digit strings and back through a NumeralEncoder, writing one
 * zero digit for each leading zero byte so those bytes survive a round trip.
 */
using System;
using System.Linq;
using System.Numerics;

namespace RenraRa.AllaBex.RWxCommon.Numerals
{
    public static class ArrayEncoderExtension
    {

        public static String Encode(this NumeralEncoder encoder, byte[] value)
        {
            if (value == null || value.Length == 0)
            {
                throw new System.ArgumentNullException("value", "Parameter is required.");
            }

            // Need reversed values because BigInteger uses LittleEndian
            byte[] tempValue = new byte[value.Length];

            value.CopyTo(tempValue, 0);

            Array.Reverse(tempValue);

            // Append a zero so variable will not interpreted as negative.
            Array.Resize(ref tempValue, value.Length + 1);

            // The extra zero high byte keeps the value non-negative: {0xFF} becomes {0xFF,0x00},
            // which is 255, not -1.
            BigInteger bi = new BigInteger(tempValue);

            // a zero value is written by its leading zero digits alone
            String result = bi.IsZero ? String.Empty : encoder.Encode(bi);

            // With Hex, {0x00,0x01} encodes 1 as "1", then gains one zero digit, giving "01".
            for (int len = 0; len < value.Length && value[len] == 0; len++)
            {
                result = encoder.Digits[0].ToString() + result;
            }
            return result;
        }

        public static byte[] DecodeToByteArr(this NumeralEncoder encoder, String value)
        {
            BigInteger number = encoder.Decode(value);
            int count = value.TakeWhile(c => c == encoder.Digits[0]).Count();
            var addedLeadingZeros = Enumerable.Repeat((byte)0, count);
            // ToByteArray is little-endian, so reversing gives big-endian, and dropped zero bytes
            // are restored from count: "00" yields {0,0}.
            var decodedValue = number.ToByteArray().Reverse().SkipWhile(b => b == 0).ToArray();
            return addedLeadingZeros.Concat(decodedValue).ToArray();
        }
    }
}
