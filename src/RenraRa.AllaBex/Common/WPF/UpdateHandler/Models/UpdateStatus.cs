using System;

namespace RenraRa.AllaBex.Common.WPF.UpdateHandler.Models
{
    /// <summary>
    /// Contains result of <see cref="Services.IUpdateCheckService.GetUpdateStatusAsync"/>.
    /// </summary>
    public class UpdateStatus
    {
        /// <summary>
        /// The defaults keep every property non-null: version 0.0.0 and empty names, as seen on a
        /// failed check.
        /// </summary>
        public UpdateStatus()
        {
            this.AvailableVersion = new Version(0, 0, 0);
            this.Name = string.Empty;
            this.FileName = string.Empty;
        }

        /// <summary>
        /// The version of update available.
        /// </summary>
        public Version AvailableVersion { get; set; }

        /// <summary>
        /// Whether update is required, not possible, or available.
        /// </summary>
        public UpdateCheckStatus Status { get; set; }

        public string Name { get; set; }

        public string FileName { get; set; }
    }
}
