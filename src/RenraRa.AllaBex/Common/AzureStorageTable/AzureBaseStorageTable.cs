/*
 * Base entity supplying the four ITableEntity members Azure Table Storage requires: partition key,
 * row key, timestamp and ETag.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace RenraRa.AllaBex.Common.AzureStorageTable
{
    public class AzureBaseStorageTable : ITableEntity
    {
        public string PartitionKey { get; set; }
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }
    }
}
