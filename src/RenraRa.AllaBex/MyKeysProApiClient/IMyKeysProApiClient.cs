/*
 * Declares the operations callers use for branch data: listing branches, registering a device, and
 * checking whether a device id is registered.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RenraRa.AllaBex.MyKeysProApiClient.Models.CustomerService;

namespace RenraRa.AllaBex.MyKeysProApiClient
{
    public interface IMyKeysProApiClient
    {
        Task<List<BranchBasicInfo>> GetBranchBasicInfoAsync();
        Task RegisterBranchDeviceAsync(DeviceReg deviceReg);
        Task<bool> IsDeviceRegisteredAsync(Guid deviceId);
    }
}
