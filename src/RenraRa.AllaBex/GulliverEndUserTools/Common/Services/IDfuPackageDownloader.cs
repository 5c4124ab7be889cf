namespace RenraRa.AllaBex.GulliverEndUserTools.Common.Services
{
    using System.Threading.Tasks;

    /// <summary>
    /// Downloads the DFU package to install on a device.
    /// </summary>
    public interface IDfuPackageDownloader
    {
        /// <summary>
        /// Gets the latest DFU package for the device with the given serial number.
        /// </summary>
        Task<byte[]> GetLatestDfuPackageAsync(string serialNumber);
    }
}
