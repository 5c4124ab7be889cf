/*
 * Maps each interface method to one relative-path HTTP call on the service client held by the base
 * class, so the base address and request handling come from how that client was set up.
 */
using RenraRa.AllaBex.MyKeysProApiServiceClient.Models.CustomerService;
using RenraRa.AllaBex.ServiceModel.ServiceClient;
using RenraRa.AllaBex.ServiceModel.ServiceClient.Api;

namespace RenraRa.AllaBex.MyKeysProApiServiceClient;

public class MyKeysProApiClient : ApiClient, IMyKeysProApiClient
{
    public MyKeysProApiClient(IServiceClient serviceClient) : base(serviceClient)
    {
    }

    public Task<List<BranchBasicInfo>> GetBranchBasicInfoAsync()
    {
        return ServiceClient.GetAsync<List<BranchBasicInfo>>("/api/branches");
    }

    public Task RegisterBranchDeviceAsync(DeviceReg deviceReg)
    {
        // The registration is sent as a JSON body, and the task carries no response value.
        return ServiceClient.PostAsync("/api/branches/device/registration", JsonContent.FromObject(deviceReg));
    }

    public Task<bool> IsDeviceRegisteredAsync(Guid deviceId)
    {
        // Interpolation writes the Guid in its default hyphenated form into the path.
        return ServiceClient.GetAsync<bool>($"/api/branches/device/{deviceId}/isregistered");
    }
}
