/*
 * Table entity for one background-service run; Start and End default to DateTime.MinValue, which
 * the storage manager treats as unset and rejects on upsert.
 */
using System;

namespace RenraRa.AllaBex.Common.AzureStorageTable
{
    public class BackgroundServiceStorage : AzureBaseStorageTable
    {
        public DateTime Start { get; set; } = DateTime.MinValue;
        public DateTime End { get; set; } = DateTime.MinValue;
        public string Scheduled { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
        public string ParentService { get; set; }

        public int DurationMinutes { get; set; }
    }
}
