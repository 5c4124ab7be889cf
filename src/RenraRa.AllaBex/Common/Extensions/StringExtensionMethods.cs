/*
 * String helpers for formatting text: putting spaces at case boundaries, reversing, grouping
 * characters into space-separated chunks of fixed or listed sizes, removing or collapsing spaces,
 * and keeping only digits. The fixed-size chunker calls SpaceRemover first. The regex-backed
 * methods use source-generated patterns declared at the bottom of the class.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace RenraRa.AllaBex.Common.Extensions
{
    public static partial class StringExtensionMethods
    {
        public static string PascalToSpaceSeparated(this string val)
        {
            // Each lowercase-uppercase pair gets a space between its two letters, so "MyHTTPValue"
            // becomes "My HTTPValue"; a run of capitals is not split.
            return LowerUpperPairRegex().Replace(val, m => $"{m.Value[0]} {m.Value[1]}");
        }

        public static string ReverseString(this string s)
        {
            var charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }  

        public static string SplitStringInEqualChunks(this string value, int chunkSize)
        {
            if (value == null) { throw new ArgumentNullException("value"); }
            if (chunkSize < 0) { throw new ArgumentOutOfRangeException("chunkSize", "Chunk size should be positive"); }
            if (chunkSize == 0) { return value; }

            // Existing spaces are removed first, so chunk boundaries count only non-space
            // characters.
            value = SpaceRemover(value);

            // The segment count is length divided by chunkSize, rounded up, and the last segment
            // takes whatever remains: "ABCDEFG" with size 3 gives three segments and the result
            // "ABC DEF G".
            var segments = Enumerable.Range(0, value.Length / chunkSize + (value.Length % chunkSize != 0 ? 1 : 0))
                                     .Select(index => ((index + 1) * chunkSize) >= value.Length ? value[(index * chunkSize)..] : value.Substring(index * chunkSize, chunkSize));

            return string.Join(" ", segments);
        }

        public static string SplitStringInCustomChunks(this string value, int[] chunksPattern)
        {
            if (value == null) { throw new ArgumentNullException("value"); }
            if (chunksPattern.Length == 0) { throw new ArgumentOutOfRangeException("chunksPattern", "Chunk size should be positive"); }

            var totalChunkSize = 0; 
            Array.ForEach(chunksPattern, cs => totalChunkSize += cs);
            // The sizes must add up exactly to the length, so every character lands in one chunk;
            // "12345678" with {3, 5} gives "123 45678".
            if(totalChunkSize != value.Length) { throw new ArgumentException("Chunks sizes' sum must be equal to string length"); }

            var result = new System.Text.StringBuilder();

            for (var i = 0; i < chunksPattern.Length; i++)
            {
                result.Append(value[..chunksPattern[i]]);
                result.Append(' ');
                // The consumed prefix is cut off, so the next size is measured from the start of
                // what remains; the Trim below removes the trailing space.
                value = value[chunksPattern[i]..];
            }

            return result.ToString().Trim();
        }

        public static string SpaceRemover(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            
            return text.Replace(" ", "");
        }

        public static string SpaceReducer(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            
            // Each run of whitespace, tabs and newlines included, becomes one space; leading and
            // trailing runs are kept as a single space, not removed.
            return WhitespaceRegex().Replace(text, " ");
        }

        public static string ExtractNumbersOnly(this string s)
        {
            // Keeps only the characters 0 to 9, so "a1-b2 c3" becomes "123".
            return NonDigitRegex().Replace(s, "");
        }

        [GeneratedRegex(@"\s+")]
        private static partial Regex WhitespaceRegex();
        [GeneratedRegex(@"[a-z][A-Z]")]
        private static partial Regex LowerUpperPairRegex();
        [GeneratedRegex("[^0-9]")]
        private static partial Regex NonDigitRegex();
    }
}
