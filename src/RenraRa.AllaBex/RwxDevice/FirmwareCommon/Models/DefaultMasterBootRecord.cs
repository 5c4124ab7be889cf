namespace RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;

/// <summary>
/// Flash layout of released devices.
/// </summary>
/// <remarks>
/// The 16 MiB serial flash, mapped at 0x90000000, with 4 KiB erasable sectors:
/// MBR 0x90000000-0x9000FFFF, XIP 0x90010000-0x9002FFFF, Metadata 0x90030000-0x9003FFFF,
/// Content 0x90040000-0x907FFFFF, Backup 0x90800000-0x90FFFFFF.
/// </remarks>
public static class DefaultMasterBootRecord
{
    const uint SERIAL_FLASH_START = 0x90000000;
    const uint SERIAL_FLASH_END = 0x90FFFFFF;

    public static MasterBootRecord GetReleaseMBR()
    {
        return new MasterBootRecord(SERIAL_FLASH_START, SERIAL_FLASH_END);
    }
}
