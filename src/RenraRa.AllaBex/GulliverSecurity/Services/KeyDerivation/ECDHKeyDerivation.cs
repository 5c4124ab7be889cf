/*
 * Derives a shared symmetric key from an ECDH P-256 agreement between a server key pair and a
 * device's public key. The server key is fixed at construction, so every DeriveKey call on one
 * instance uses the same key pair.
 */
using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace RenraRa.AllaBex.GulliverSecurity.Services.KeyDerivation
{
    /// <summary>
    /// Implements ECDH key derivation (SP800-56A, 5.7.1.2 ECC CDH) for the Gulliver crypto system.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class ECDHKeyDerivation
    {
        private readonly CngKey serverKey;

        public ECDHKeyDerivation(CngKey serverKey = null)
        {
            if (serverKey == null)
            {
                // With no key supplied, a new ephemeral P-256 key is created, and its public half
                // is reachable only through ServerKey.
                serverKey = CngKey.Create(CngAlgorithm.ECDiffieHellmanP256);
            }

            this.serverKey = serverKey;
        }

        public CngKey ServerKey => serverKey;

        public byte[] DeriveKey(CngKey deviceKey, byte[] prepend)
        {
            using var key = new ECDiffieHellmanCng(serverKey);

            key.KeyDerivationFunction = ECDiffieHellmanKeyDerivationFunction.Hash;
            key.HashAlgorithm = CngAlgorithm.Sha256;
            // With the Hash function, the key is SHA-256 over prepend followed by the shared
            // secret, so a different prepend gives a different key.
            key.SecretPrepend = prepend;

            return key.DeriveKeyMaterial(deviceKey);
        }
    }
}
