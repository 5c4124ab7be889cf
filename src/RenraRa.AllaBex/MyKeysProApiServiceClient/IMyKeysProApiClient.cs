/*
 * Declares async operations for listing branches, registering a branch device and checking whether
 * a device is registered.
 */
using RenraRa.AllaBex.MyKeysProApiServiceClient.Models.CustomerService;

namespace RenraRa.AllaBex.MyKeysProApiServiceClient;

public interface IMyKeysProApiClient
{
    Task<List<BranchBasicInfo>> GetBranchBasicInfoAsync();
    Task RegisterBranchDeviceAsync(DeviceReg deviceReg);
    Task<bool> IsDeviceRegisteredAsync(Guid deviceId);
}
