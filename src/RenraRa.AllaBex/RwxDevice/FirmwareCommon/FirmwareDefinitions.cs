using System;

namespace RenraRa.AllaBex.RwxDevice.FirmwareCommon
{
    public static class FirmwareDefinitions
    {
        /// <summary>
        /// Smallest erasable unit of the serial flash: files are placed on sector boundaries
        /// </summary>
        public const uint FLASH_ERASABLE_SECTOR_SIZE = 4096;
    }

    /// <summary>
    /// Bits of <see cref="FirmwarePackageEntry.Attributes"/> (bits 0-1 access mode, bit 2 device write allowed)
    /// </summary>
    [Flags]
    public enum FlashAttributes : byte
    {
        /// <summary>
        /// The space is two banks of equal size, written in turn
        /// </summary>
        DoubleBankRW = 0x02
    }

    /// <summary>
    /// Values of <see cref="FirmwarePackageEntry.EncryptionMode"/>
    /// </summary>
    public enum FirmwareContentEncryptionMode : byte
    {
        None = 0x01,
        AESGCM = 0x83,
        AESOnTheFlyDecryption = 0x84
    }

    /// <summary>
    /// Values of <see cref="FirmwarePackageEntry.KeyIndex"/>: 0x60-0x63 are the OTFDEC keys 0-3
    /// </summary>
    public static class FirmwareContentKeyIndexes
    {
        public const byte AES_GCM_ENCRYPTION_ID = 0x60;
        public const byte AES_OTFDEC_ID = 0x62;
        public const byte NO_ENCRYPTION_ID = 0x44;
    }
}
