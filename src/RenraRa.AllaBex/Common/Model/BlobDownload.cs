/*
 * Holds a downloaded file's original name, its bytes and their length.
 */
namespace RenraRa.AllaBex.Common.Model
{
    public class BlobDownload
    {
        public string OriginalName { get; set; }
        public byte[] Content { get; set; }
        public long ContentLength { get; set; }
        
    }
}
