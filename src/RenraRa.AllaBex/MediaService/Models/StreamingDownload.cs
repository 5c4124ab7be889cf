using System.IO;

namespace RenraRa.AllaBex.MediaService.Models
{
    public class StreamingDownload
    {
        public long Length { get; set; }

        public Stream Stream { get; set; }

        public byte[] MD5 { get; set; }
    }
}
