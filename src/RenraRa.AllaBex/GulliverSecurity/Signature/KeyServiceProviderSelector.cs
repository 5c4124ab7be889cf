namespace RenraRa.AllaBex.GulliverSecurity.Signature
{
    /// <summary>
    /// Selects which key service provider to encrypt and sign with.
    /// </summary>
    public enum KeyServiceProviderSelector
    {
        /// <summary>
        /// AzureKeyVault is 0, so it is this enum's default value.
        /// </summary>
        AzureKeyVault,
        LocalProvider
    }
}
