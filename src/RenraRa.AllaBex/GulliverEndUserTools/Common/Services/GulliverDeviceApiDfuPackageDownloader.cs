namespace RenraRa.AllaBex.GulliverEndUserTools.Common.Services
{
    using System.Threading.Tasks;
    using RenraRa.AllaBex.GulliverDeviceApiClient;

    /// <summary>
    /// DFU package download implementation based around the google backed gulliver device API nginx
    /// </summary>
    public class GulliverDeviceApiDfuPackageDownloader : IDfuPackageDownloader
    {
        private readonly IGulliverDeviceApiClient gulliverDeviceApiClient;

        /// <summary>
        /// The downloader adds no logic of its own: the serial number, the returned bytes and any
        /// exception pass through the injected client unchanged.
        /// </summary>
        public GulliverDeviceApiDfuPackageDownloader(IGulliverDeviceApiClient gulliverDeviceApiClient)
        {
            this.gulliverDeviceApiClient = gulliverDeviceApiClient;
        }

        /// <inheritdoc />
        public Task<byte[]> GetLatestDfuPackageAsync(string serialNumber) =>
            this.gulliverDeviceApiClient.GetLatestDfuPackageAsync(serialNumber);
    }
}
