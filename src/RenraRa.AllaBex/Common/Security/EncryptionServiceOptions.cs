namespace RenraRa.AllaBex.Common.Security
{
    /// <summary>
    /// Both keys stay null until set from configuration.
    /// </summary>
    public class EncryptionServiceOptions
    {
        /// <summary>
        /// key to use for encryption
        /// </summary>
        public byte[] Key { get; set; }

        /// <summary>
        /// auth key 
        /// </summary>
        public byte[] AuthKey { get; set; }
    }
}
