namespace RenraRa.AllaBex.GulliverSecurity.Models
{
    /// <summary>
    /// Magic numbers of the CNG P-256 key blobs (BCRYPT_ECCKEY_BLOB).
    /// </summary>
    public enum KeyBlobMagicNumber : uint
    {
        EcdhPublicP256 = 0x314B4345,
        EcdhPrivateP256 = 0x324B4345,
        EcdsaPublicP256 = 0x31534345,
        EcdsaPrivateP256 = 0x32534345
    }
}
