/*
 * Flag bits carried in the top two bits of a frame header's first byte.
 */
namespace RenraRa.AllaBex.Devices;

[Flags]
public enum MessageFlags
{
    None = 0,
    Fault = 1 << 6,
    DeviceInitiated = 1 << 7
}
