/*
 * Describes one change to a stored file: its name, bytes, length, subfolder path and string
 * attributes, plus IsRename with OldFileName and an IsDeleted flag.
 */
using System.Collections.Generic;

namespace RenraRa.AllaBex.Common.Model
{
    public class BlobUpload
    {
        public bool IsRename { get; set; }
        public string OldFileName { get; set; }
        public bool IsDeleted { get; set; }
        public string FileName { get; set; }
        public long ContentLength { get; set; }
        public byte[] Content { get; set; }
        public string SubFolderPath { get; set; }
        public IDictionary<string, string> Attributes { get; set; }

    }
}
