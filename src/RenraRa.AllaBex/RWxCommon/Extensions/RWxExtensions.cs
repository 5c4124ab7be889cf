using System;
using RenraRa.AllaBex.Devices.Products;
using RenraRa.AllaBex.RwxDevice.Model;
using RenraRa.AllaBex.RWxCommon.Numerals;

namespace RenraRa.AllaBex.RWxCommon.Extensions
{
    /// <summary>
    /// An RWx serial number is the custom Base32 text of the device's 16-byte id; its first digit is the
    /// device's <see cref="HardwareType"/>.
    /// </summary>
    public static class RWxExtensions
    {
        public static Guid RWxDeviceId(this string serialNumber)
        {
            byte[] bytes = NumeralEncoder.CustomBase32.DecodeToByteArr(serialNumber);

            if (bytes.Length != 16)
            {
                throw new ArgumentException($"{serialNumber} is not an RWx serial number", nameof(serialNumber));
            }

            return new Guid(bytes, bigEndian: true);
        }

        public static HardwareType RWxHardwareType(this string serialNumber)
        {
            return (HardwareType)(int)NumeralEncoder.CustomBase32.Decode(serialNumber.Substring(0, 1));
        }

        public static Guid ProductTypeId(this HardwareType hardwareType)
        {
            return hardwareType switch
            {
                HardwareType.RW5 => KnownProducts.RW5,
                HardwareType.SmartAerialPlus => KnownProducts.SmartAerialPlus,
                _ => throw new ArgumentException($"{hardwareType} is not a known product", nameof(hardwareType))
            };
        }

        /// <summary>
        /// The environment the device says it was made for; <see cref="ArgumentException"/> when it does not say.
        /// </summary>
        public static DeviceEnvironment Environment(this DeviceStatus status)
        {
            return Enum.Parse<DeviceEnvironment>(status.SoftwareInfo?.Environment
                ?? throw new ArgumentException("The device does not report its environment", nameof(status)), true);
        }
    }
}
