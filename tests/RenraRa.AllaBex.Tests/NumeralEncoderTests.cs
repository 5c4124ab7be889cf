using System.Numerics;
using RenraRa.AllaBex.RWxCommon.Numerals;
using Xunit;

namespace RenraRa.AllaBex.Tests
{
    public class NumeralEncoderTests
    {
        [Fact]
        public void EncodesAValueAndDecodesItBack()
        {
            var encoder = new NumeralEncoder("0123456789ABCDEF");

            Assert.Equal("FF", encoder.Encode(255));
            Assert.Equal(new BigInteger(255), encoder.Decode("ff"));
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
