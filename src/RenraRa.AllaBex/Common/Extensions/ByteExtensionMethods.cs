/*
 * Reverses any byte sequence into a new array, so {1, 2, 3} becomes {3, 2, 1}.
 */
using System.Collections.Generic;
using System.Linq;

namespace RenraRa.AllaBex.Common.Extensions
{
    public static class ByteExtensionMethods
    {
        public static byte[] ReverseBytes(this IEnumerable<byte> input)
        {
            return input.Reverse().ToArray();
        }
    }
}
