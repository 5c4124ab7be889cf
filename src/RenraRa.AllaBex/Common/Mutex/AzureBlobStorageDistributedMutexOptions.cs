using System;

namespace RenraRa.AllaBex.Common.Mutex
{
    /// <summary>
    /// Blob mutex settings: a non-empty ConnectionString is used instead of AccountUri, and
    /// ContainerName names the container.
    /// </summary>
    public class AzureBlobStorageDistributedMutexOptions
    {
        public string ConnectionString { get; set; }
        public Uri AccountUri { get; set; }
        public string ContainerName { get; set; }
    }
}
