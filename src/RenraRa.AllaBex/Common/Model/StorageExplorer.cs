/*
 * One storage listing, split into a list of folder entries and a list of file entries.
 */
using System.Collections.Generic;

namespace RenraRa.AllaBex.Common.Model
{
    public class StorageExplorer
    {
        public List<StorageFolderDetails> Folders { get; set; }
        public List<StorageFileDetails> Files { get; set; }
    }
}
