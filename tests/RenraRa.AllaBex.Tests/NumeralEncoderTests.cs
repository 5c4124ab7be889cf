using System.Numerics;
using RenraRa.AllaBex.RWxCommon.Numerals;
using Xunit;

namespace RenraRa.AllaBex.Tests
{
    public class NumeralEncoderTests
    {
        [Theory]
        [InlineData("01", 10, "1010")]
        [InlineData("0123456789ABCDEF", 255, "FF")]
        [InlineData("0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ", 35, "Z")]
        public void EncodesKnownValuesAndDecodesThemBack(string digits, int value, string expected)
        {
            var encoder = new NumeralEncoder(digits);

            Assert.Equal(expected, encoder.Encode(value));
            Assert.Equal(new BigInteger(value), encoder.Decode(expected.ToLowerInvariant()));
        }

        [Fact]
        public void ByteArraysKeepTheirLeadingZeros()
        {
            var bytes = new byte[] { 0, 0, 0x12, 0x00, 0xFE };

            var text = NumeralEncoder.CustomBase32.Encode(bytes);

            Assert.StartsWith("00", text);
            Assert.Equal(bytes, NumeralEncoder.CustomBase32.DecodeToByteArr(text));
        }

        [Fact]
        public void RefusesDigitsOutsideTheBase()
        {
            Assert.Throws<ArgumentException>(() => NumeralEncoder.Base58.Decode("0OIl"));
            Assert.Throws<ArgumentNullException>(() => NumeralEncoder.Hex.Decode(" "));
        }
    }
}
