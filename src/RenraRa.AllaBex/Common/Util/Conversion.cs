/*
 * Static helpers that convert between hex text, byte arrays, unsigned integers, IPv4 addresses,
 * Base64 strings and Unix-epoch seconds. The methods share no state; HexStringToByteArray forwards
 * to ToByteArray, and ToHexString and the two-argument ToString forward to the offset-based
 * ToString.
 */
using System;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace RenraRa.AllaBex.Common.Util
{
    public static class Conversion
    {
        #region Hex

        public static byte[] HexStringToByteArray(this string hexString)
        {
            return ToByteArray(hexString);
        }

        public static byte[] ToByteArray(string hexString)
        {
            // A null or empty input gives null, not an empty array.
            if (string.IsNullOrEmpty(hexString))
                return null;

            hexString = hexString.Replace(" ", "");
            if (hexString == null)
                return null;

            // Fix the odd length issue
            if (hexString.Length % 2 == 1)
                hexString = "0" + hexString;

            // Each pair of hex characters becomes one byte: "ABC" is padded to "0ABC" and gives
            // {0x0A, 0xBC}. Convert.ToByte throws FormatException on a non-hex pair.
            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        public static string ToHexString(this byte[] data, bool addSpaces = false)
        {
            // Accessing data.Length throws NullReferenceException when the array is null.
            return ToString(data, 0, data.Length, addSpaces);
        }

        public static string ToBinaryString(this byte[] data)
        {
            int length = data.Length * 8;
            StringBuilder sb = new StringBuilder(length);
            foreach (byte b in data)
            {
                // Convert.ToString drops leading zeros, so each byte is left-padded to 8 digits: 5
                // gives "101", which becomes "00000101".
                string s = Convert.ToString(b, 2);
                while (s.Length < 8)
                    s = s.Insert(0, "0");
                sb.Append(s);
            }
            return sb.ToString();
        }


        public static string ToString(byte[] data, bool addSpace)
        {
            return ToString(data, 0, data.Length, addSpace);
        }

        public static string ToString(byte[] data, int offset, int length, bool addSpace)
        {
            StringBuilder sb = new StringBuilder();
            // Each byte takes two characters, or three with a separator. The trailing separator is
            // removed afterwards, so {0x1A, 0x2B} gives "1A 2B".
            sb.EnsureCapacity(addSpace ? length * 3 : length * 2);
            for (int i = 0; i < length; i++)
            {
                sb.Append(data[i + offset].ToString("X2"));
                if (addSpace)
                    sb.Append(' ');
            }
            if (addSpace && sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }

        public static uint HexStringToUint(string text)
        {
            text = text.Trim();

            // Only a lowercase "0x" prefix is stripped. NumberStyles.HexNumber accepts no prefix,
            // so "0X1F" throws FormatException.
            if (text.StartsWith("0x"))
            {
                text = text.Substring(2);
            }

            // An empty string or a bare "0x" yields 0. More than 8 significant hex digits makes
            // uint.Parse throw OverflowException.
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }

            return uint.Parse(text, NumberStyles.HexNumber);
        }

        public static ulong HexStringToUlong(string text)
        {
            text = text.Trim();

            if (text.StartsWith("0x"))
            {
                text = text.Substring(2);
            }

            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }

            return ulong.Parse(text, NumberStyles.HexNumber);
        }
        /// <summary>
        /// Returns {high, low}. BitConverter uses machine byte order, so on little-endian hosts
        /// bytes[0] is the least significant byte of its word. With 10 bytes, bytes 0–1 fill the
        /// high word and bytes 2–9 form the low word.
        /// </summary>
        public static ulong[] ByteArrToULongArr(byte[] bytes)
        {
            if (bytes.Length <= 8)
            {
                var arr = new byte[8];
                Array.Copy(bytes, 0, arr, 0, bytes.Length);
                return new ulong[] { 0, BitConverter.ToUInt64(arr, 0) };
            }
            else if (bytes.Length > 8 && bytes.Length <= 16)
            {
                var arr1 = new byte[8];
                Array.Copy(bytes, 0, arr1, 0, bytes.Length - 8);
                return new ulong[] { BitConverter.ToUInt64(arr1, 0), BitConverter.ToUInt64(bytes, bytes.Length - 8) };
            }
            else
                throw new Exception("Input array is too long");
        }

        /// <summary>
        /// Returns {high, low}. An empty string throws FormatException, whereas HexStringToUlong
        /// returns 0 for it.
        /// </summary>
        public static ulong[] HexStringToULongArr(string text)
        {
            text = text.Trim();
            if (text.StartsWith("0x"))
            {
                text = text.Substring(2);
            }
            if (text.Length <= 16)
            {
                return new ulong[] { 0, ulong.Parse(text, NumberStyles.HexNumber) };

            }
            else if (text.Length > 16 && text.Length <= 32)
            {
                while (text.Length != 32) text = "0" + text;
                // Text of 17 to 32 digits is left-padded to 32 and split in halves: "1" followed
                // by 16 zeros gives {1, 0}.
                return new ulong[] { ulong.Parse(text.Substring(0, 16), NumberStyles.HexNumber), ulong.Parse(text.Substring(16), NumberStyles.HexNumber) };
            }
            else

                throw new ArgumentException("Input string is too long.");
        }

        #endregion Hex

        public static uint? IPStringToUint(string ipAddressStr)
        {
            IPAddress ipAddress = null;
            uint? ipAddressInt = null;
            // Text that is null or cannot be parsed leaves the result null.
            if (IPAddress.TryParse(ipAddressStr, out ipAddress))
            {
                byte[] arr = ipAddress.GetAddressBytes();
                Array.Reverse(arr);
                ipAddressInt = BitConverter.ToUInt32(arr, 0);
            }
            return ipAddressInt;
        }

        public static string IPUintToString(UInt32 ipAddressInt)
        {
            byte[] bytes = BitConverter.GetBytes(ipAddressInt);
            Array.Reverse(bytes);
            return new IPAddress(bytes).ToString();
        }

        public static string Base64Decode(string base64EncodedData)
        {
            // FromBase64String throws FormatException on malformed input, and the decoded bytes
            // are read as UTF-8.
            byte[] base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }

        public static string Base64Encode(string plainText)
        {
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        public static string GetNumeric(string s)
        {
            // Keeps only the ASCII digits: "+44 (0)20" gives "44020".
            return System.Text.RegularExpressions.Regex.Replace(s, "[^0-9]", "");
        }

        public static DateTime ConvertFromUnixTimestamp(double timestamp)
        {
            var origin = new DateTime(1970, 01, 01, 00, 00, 00, 0);
            return origin.AddSeconds(timestamp);
        }

        public static double ConvertToUnixTimestamp(DateTime date)
        {
            var origin = new DateTime(1970, 01, 01, 00, 00, 00, 0);
            // ToUniversalTime treats an Unspecified Kind as local time. The floor drops fractional
            // seconds.
            var diff = date.ToUniversalTime() - origin;
            return Math.Floor(diff.TotalSeconds);
        }

        public static UInt32 DateToInt(DateTime date)
        {
            //dateMS = 28/08/2016 11:20:00 00
            //epoch = 01/01/1970 00:00:00 00

            if (date == DateTime.MinValue)
            {
                //empty datetime will cause an exception
                return 0;
            }

            var epoch = new DateTime(1970, 1, 1);
            // Unlike ConvertToUnixTimestamp, this applies no time-zone conversion. The cast to
            // UInt32 drops the fraction.
            var elapsedSeconds = (UInt32)date.Subtract(epoch).TotalSeconds;
            return elapsedSeconds;
        }

        public static DateTime IntToDate(UInt32 elapsedSeconds)
        {
            // 0 maps back to MinValue, matching DateToInt. The epoch instant itself also encodes
            // as 0, so it decodes as MinValue.
            if (elapsedSeconds == 0)
            {
                return DateTime.MinValue;
            }

            var date = (new DateTime(1970, 1, 1)).AddSeconds(elapsedSeconds);

            return date;
        }
    }
}
