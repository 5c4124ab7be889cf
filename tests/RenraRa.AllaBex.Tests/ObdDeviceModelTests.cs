using System.ComponentModel.DataAnnotations;
using RenraRa.AllaBex.ObdDeviceService.Models;
using RenraRa.AllaBex.ObdDeviceService.Models.Extensions;
using RenraRa.AllaBex.ObdDeviceService.Models.ImmoBlocks;
using Xunit;

namespace RenraRa.AllaBex.Tests
{
    public class ObdDeviceModelTests
    {
        [Theory]
        [InlineData("OBSA0001", "OBDSnoop", "OBD Snoop ID88", null)]
        [InlineData("VOL00001", "volvodongle", null, null)]
        [InlineData("", "OBDSnoop", "x", "SerialNo must be provided")]
        [InlineData("OBSA0001", "", "x", "ProductType must be provided")]
        [InlineData("OBSA0001", "Toaster", "x", "Toaster is not a valid productTypeName")]
        [InlineData("OBSA0001", "OBDSnoop", null, "Variant must be provided for OBDSnoop devices")]
        [InlineData("OBSA0001", "VolvoDongle", null, "Serial Number format invalid for specified ProductType")]
        [InlineData("VOL00001", "OBDSnoop", "x", "Serial Number format invalid for specified ProductType")]
        public void ValidateChecksSerialTypeAndVariant(string serial, string type, string variant, string error)
        {
            var device = new ObdDevice { SerialNo = serial, ProductType = type, Variant = variant };

            if (error == null)
            {
                device.Validate();
            }
            else
            {
                Assert.StartsWith(error, Assert.Throws<ValidationException>(() => device.Validate()).Message);
            }
        }

        [Theory]
        [InlineData("obsd1234", true, "OBD Snoop ID47 & ID49-1E")]
        [InlineData("OBSZ1234", false, null)]
        [InlineData("OBS", false, null)]
        public void InfersTheVariantFromTheSerialPrefix(string serial, bool inferred, string variant)
        {
            Assert.Equal(inferred, ProductHelper.TryInferVariantName(serial, out var name));
            Assert.Equal(variant, name);
        }

        [Fact]
        public void ImmoBlocksDropUnsetTransponderIdsAndCheckTheirKeys()
        {
            var deviceId = Guid.NewGuid();
            var expires = DateTimeOffset.UtcNow.AddDays(1);
            var id47 = new ID47AndID49ImmoBlock { TransponderIds = { 0, 0x1A2B, uint.MaxValue }, SecretKey = new byte[16] };
            var id88 = new ID88ImmoBlock { KeyIds = { 0xFF }, ComponentSecurity = new byte[15] };

            id47.Validate();
            var block = id47.ToImmoBlock(deviceId, expires);

            Assert.Equal(new[] { "00001A2B" }, block.TransponderIds);
            Assert.Equal(nameof(ID47AndID49ImmoBlock), block.Type);
            Assert.Equal(deviceId, block.ObdDeviceId);
            Assert.Equal("ComponentSecurity length invalid", Assert.Throws<ValidationException>(() => id88.Validate()).Message);
            Assert.Equal("TransponderIds is empty", Assert.Throws<ValidationException>(() => new ID47AndID49ImmoBlock().Validate()).Message);
        }

        [Theory]
        [InlineData(null, null, true)]
        [InlineData(true, false, false)]
        public void ProductionTestSucceedsUnlessATestFailed(bool? ftdiInterface, bool? canLoopback, bool success)
        {
            var result = new ProductionTestResult { FtdiInterfaceTest = ftdiInterface, CANLoopbackTest = canLoopback };

            Assert.Equal(success, result.Success());
        }
    }
}
