/*
 * Settings passed through AddAzureStorage's configure action: the connection string and the table
 * name for background-service run records.
 */
namespace RenraRa.AllaBex.Common.AzureStorageTable
{
    public class AzureStorageOption
    {
        public StorageConfig BackgroundService { get; set; }
    }
    public class StorageConfig
    {
        public string ConnectionString { get; set; }
        public string LatestUpdateTable { get; set; }
    }
}
