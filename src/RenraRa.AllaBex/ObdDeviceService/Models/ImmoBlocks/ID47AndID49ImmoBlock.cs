/*
 * Holds the transponder IDs and 16-byte AES-128 key for ID47/ID49 immobilizers. Validate checks
 * them, and ToImmoBlock converts them into a storable ImmoBlock tagged with this class name.
 */
using System.ComponentModel.DataAnnotations;

namespace RenraRa.AllaBex.ObdDeviceService.Models.ImmoBlocks
{
    public class ID47AndID49ImmoBlock : ITransponderImmoBlock
    {
        public ID47AndID49ImmoBlock()
        {
            TransponderIds = new List<uint>();
            SecretKey = Array.Empty<byte>();
        }

        /// <summary>
        /// Transponder IDs
        /// </summary>
        public List<uint> TransponderIds { get; set; }
        /// <summary>
        /// Key,  AES-128 (16 bytes)
        /// </summary>
        public byte[] SecretKey { get; set; }

        public ImmoBlock ToImmoBlock(Guid deviceId, DateTimeOffset expiresAt)
        {
            // IDs 0 and uint.MaxValue are dropped, and the rest become eight uppercase hex digits,
            // so 255 becomes "000000FF". Data shares the SecretKey array rather than copying it.
            return new ImmoBlock
            {
                ObdDeviceId = deviceId,
                Type = nameof(ID47AndID49ImmoBlock),
                ExpiresAt = expiresAt,
                TransponderIds = TransponderIds.Where(x => x != 0 && x != uint.MaxValue).Select(x => x.ToString("X8")).ToList(),
                Data = SecretKey
            };
        }

        public void Validate()
        {
            // Requires at least one ID before the key length check runs.
            if (!TransponderIds.Any())
            {
                throw new ValidationException("TransponderIds is empty");
            }
            if (SecretKey == null || SecretKey.Length != 16)
            {
                throw new ValidationException("SecretKey length invalid");
            }
        }
    }
}
