using System.ComponentModel.DataAnnotations;

namespace RenraRa.AllaBex.ObdDeviceService.Models.ImmoBlocks
{
    /// <summary>
    /// Stored form of an ITransponderImmoBlock. Type holds the producing class name, and Data holds
    /// that block's key bytes.
    /// </summary>
    public class ImmoBlock
    {
        /// <summary>
        /// Defaults are non-null, but an empty Type still fails [Required], which rejects empty
        /// strings unless AllowEmptyStrings is set.
        /// </summary>
        public ImmoBlock()
        {
            Data = Array.Empty<byte>();
            Type = string.Empty;
            TransponderIds = new List<string>();
        }
        /// <summary>
        /// Database:  id (uuid)
        /// </summary>
        public Guid? Id { get; set; }
        /// <summary>
        /// Database:  created_at (timestamp)
        /// </summary>
        public DateTimeOffset? CreatedAt { get; set; }
        /// <summary>
        /// Database:  obd_device_id (uuid.Must exists in ObdDevice table)
        /// </summary>
        [Required]
        public Guid ObdDeviceId { get; set; }
        /// <summary>
        /// Database:  type (varchar(100))
        /// </summary>
        [Required]
        public string Type { get; set; }
        /// <summary>
        /// Database:  expires_at
        /// </summary>
        [Required]
        public DateTimeOffset ExpiresAt { get; set; }
        /// <summary>
        /// Database:  transponder_ids (string[])
        /// </summary>
        public List<string> TransponderIds { get; set; }
        /// <summary>
        /// Database:  data (byte[], max 4096 bytes)
        /// </summary>
        [Required, MaxLength(4096)]
        public byte[] Data { get; set; }
    }
}
