using System;

namespace RenraRa.AllaBex.Common.FileStorage
{
    /// <summary>
    /// Options bound from configuration. Only SasTokenDuration has a default; the connection string
    /// and container names stay null if unset.
    /// </summary>
    public class StorageOptions
    {
        public StorageOptions()
        {
            // 15 seconds applies only when configuration does not set SasTokenDuration.
            this.SasTokenDuration = TimeSpan.FromSeconds(15);
        }

        /// <summary>
        /// Blob Storage connection string
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Default container for KCP connection string: "StorageContainer:DefaultContainerName=kcp-files-local"
        /// </summary>
        public string DefaultContainerName { get; set; }

        /// <summary>
        /// Private container for KCP connection string: "StorageContainer:PrivateContainerName=kcp-private-files-local"
        /// </summary>
        public string PrivateContainerName { get; set; }

        /// <summary>
        /// WebFilesBrowser root folder for KCP connection string: "WebFilesBrowserRoot=http://localhost/cp/WebFilesBrowser"
        /// </summary>
        public string WebFilesBrowserRoot { get; set; }

        /// <summary>
        /// SAS URL token duration
        /// </summary>
        public TimeSpan SasTokenDuration { get; set; }
    }
}
