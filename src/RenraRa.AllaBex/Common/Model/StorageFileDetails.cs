/*
 * Describes one stored file by its name, content type, StorageFileType value and a content Stream.
 */
using System.IO;
namespace RenraRa.AllaBex.Common.Model
{
    public class StorageFileDetails
    {
        public string Name { get; set; }
        public string FileContentType { get; set; }
        public StorageFileType FileType { get; set; }
        public Stream Stream { get; set; }
    }
}
