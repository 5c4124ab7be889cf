/*
 * Contract for fetching a device's latest DFU package as bytes.
 */
using System.Threading.Tasks;

namespace RenraRa.AllaBex.GulliverDeviceApiClient
{
    public interface IGulliverDeviceApiClient
    {
        public Task<byte[]> GetLatestDfuPackageAsync(string serialNumber);
    }
}
