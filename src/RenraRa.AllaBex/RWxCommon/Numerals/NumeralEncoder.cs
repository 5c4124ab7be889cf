using System;
using System.Linq;
using System.Collections.Generic;
using System.Numerics;

namespace RenraRa.AllaBex.RWxCommon.Numerals
{
    /// <summary>
    /// Simple one character encoder, i.e. Base 2 (binary), Base 8 (octal), Base 16 (hex) or Base 32
    /// </summary>
    public class NumeralEncoder
    {
        /// <summary>
        /// Pre-defined binary (Base 2) encoder
        /// </summary>
        public static readonly NumeralEncoder Binary = new NumeralEncoder("01");

        /// <summary>
        /// Pre-defined octal (Base 8) encoder
        /// </summary>
        public static readonly NumeralEncoder Octal = new NumeralEncoder("01234567");

        /// <summary>
        /// Pre-defined hexadecimal (Base 16) encoder
        /// </summary>
        public static readonly NumeralEncoder Hex = new NumeralEncoder("0123456789ABCDEF");

        /// <summary>
        /// Pre-defined custom Base 32.
        /// </summary>
        public static readonly NumeralEncoder CustomBase32 = new NumeralEncoder("0123456789ABCDEFGHKMNPQRSTUVWXYZ");

        /// <summary>
        /// Pre-defined standard Base 32.
        /// </summary>
        public static readonly NumeralEncoder StdBase32 = new NumeralEncoder("ABCDEFGHIJKLMNOPQRSTUVWXYZ234567");

        /// <summary>
        /// Pre-defined Base 36
        /// </summary>
        public static readonly NumeralEncoder Base36 = new NumeralEncoder("0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ");

        /// <summary>
        /// Pre-defined Base 58: digits 1-9, upper and lower case letters,
        /// without '0', 'O', 'I' and 'l'.
        /// </summary>
        public static readonly NumeralEncoder Base58 = new NumeralEncoder("123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz");

        public NumeralEncoder(String digits) : this(digits.ToCharArray())
        {
        }

        /// <summary>
        /// A digit's value is its index in the array, and the radix is the digit count.
        /// </summary>
        public NumeralEncoder(char[] digits)
        {
            Digits = digits;
            Radix = (uint)digits.Length;
            BitsPerDigit = Math.Log(Radix, 2);
        }

        /// <summary>
        /// The digits that will be used within the encoding
        /// </summary>
        public readonly char[] Digits;

        /// <summary>
        /// Base of the digits etc. Binary is 2, Hex is 16 etc.
        /// </summary>
        public uint Radix { get; }
        private double BitsPerDigit { get; }

        public String Encode(BigInteger value)
        {
            Stack<char> encoded = new Stack<char>();
            // The do-while makes zero encode as one digit, e.g. "0" for Hex, not an empty string.
            do
            {
                // Digits are produced least significant first, so the stack reverses them. Hex 26:
                // 26 % 16 = 10 gives 'A', then 1 gives '1', so the result is "1A".
                encoded.Push(Digits[(int)(value % Radix)]);
                value /= Radix;
            } while (value != 0);
            return new String(encoded.ToArray());
        }
        public BigInteger Decode(String value)
        {
            // Empty or whitespace-only input is rejected before decoding.
            if (String.IsNullOrWhiteSpace(value))
            {
                throw new System.ArgumentNullException("value", "Parameter is required.");
            }

            BigInteger result = 0;
            // Input is upper-cased only for alphabets with no lower-case digit, so Hex accepts
            // "ff" while Base58 stays case-sensitive.
            if (!Digits.Any(Char.IsLower))
            {
                value = value.ToUpperInvariant();
            }

            // Hex "1A": 0 * 16 + 1 = 1, then 1 * 16 + 10 = 26.
            for (int i = 0; i < value.Length; i++)
            {
                // If a digit appears twice in the alphabet, its first index is used.
                int digitToDecode = Array.IndexOf(Digits, value[i]);

                if (digitToDecode < 0)
                {
                    throw new ArgumentException(String.Format("'{0}' is not a valide Base{1} digit.", value[i], Radix));
                }

                // result = result * Radix + digitToDecode
                result = (result * Radix) + (uint)digitToDecode;
            }

            return result;
        }
    }
}
