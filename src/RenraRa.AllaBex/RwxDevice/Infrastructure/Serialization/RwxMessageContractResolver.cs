using RenraRa.AllaBex.Devices.Serialization;

namespace RenraRa.AllaBex.RwxDevice.Infrastructure.Serialization;

/// <summary>
/// Message contracts of the RWx devices.
/// </summary>
public class RwxMessageContractResolver : DeviceMessageContractResolver
{
}
