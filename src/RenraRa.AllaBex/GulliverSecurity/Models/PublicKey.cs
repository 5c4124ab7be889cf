namespace RenraRa.AllaBex.GulliverSecurity.Models
{
    /// <summary>
    /// A named P-256 public key.
    /// </summary>
    public class PublicKey
    {
        /// <summary>
        /// Key blob magic number (<see cref="KeyBlobMagicNumber"/>).
        /// </summary>
        public uint KeyType { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Functional identifier (max. 32 bytes).
        /// </summary>
        public byte[] FunctionalId { get; set; }

        /// <summary>
        /// Public point X | Y (64 bytes).
        /// </summary>
        public byte[] Data { get; set; }
    }
}
