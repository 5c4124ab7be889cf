/*
 * Settings for file storage: a connection string, an account Uri, default and private container
 * names, a web files browser root, and SasTokenDuration, which is 15 seconds unless set.
 */
using System;
namespace RenraRa.AllaBex.Common.FileStorage
{
    public class StorageOptions
    {
        public StorageOptions()
        {
            SasTokenDuration = TimeSpan.FromSeconds(15);
        }

        public string ConnectionString { get; set; }
        public Uri AccountUri { get; set; }
        public string DefaultContainerName { get; set; }
        public string PrivateContainerName { get; set; }
        public string WebFilesBrowserRoot { get; set; }
        public TimeSpan SasTokenDuration { get; set; }
    }
}
