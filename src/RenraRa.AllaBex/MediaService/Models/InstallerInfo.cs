using System;

namespace RenraRa.AllaBex.MediaService.Models
{
    public class InstallerInfo
    {
        public string Name { get; set; }

        public string FileName { get; set; }

        public Version Version { get; set; }

        public Version MinimumVersion { get; set; }
    }
}
