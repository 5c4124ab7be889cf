/*
 * Classifies a device as physical, virtual or Gulliver.
 */
namespace RenraRa.AllaBex.Devices;

public enum DeviceType
{
    Physical,
    Virtual,
    Gulliver
}
