using RenraRa.AllaBex.GulliverSecurity.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;

namespace RenraRa.AllaBex.GulliverSecurity.Extensions
{
    /// <summary>
    /// CngKey helper functions.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class CngKeyExtensions
    {
        /// <summary>
        /// Converts a <see cref="PublicKey"/> to CngKeyTinySeP256 (valid for all key types).
        /// </summary>
        /// <param name="publicKey">The <see cref="PublicKey"/>.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">KeyType valid is not valid</exception>
        public static CngKey ToCngKey(this PublicKey publicKey)
        {
            if (!Enum.IsDefined(typeof(KeyBlobMagicNumber), publicKey.KeyType))
                throw new ArgumentException($"KeyType: {publicKey.KeyType} is not valid", nameof(publicKey));

            return ToCngKey(publicKey.Data, (KeyBlobMagicNumber)publicKey.KeyType);
        }

        /// <summary>
        /// Converts a array to CngKeyTinySeP256 (valid for all key types).
        /// </summary>
        /// <param name="publicKeyBytes">The key as a byte array.</param>
        /// <param name="keyBlobMagicNumber">The public key type which must be valid in <see cref="KeyBlobMagicNumber"/>.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Key data length is not valid</exception>
        public static CngKey ToCngKey(this byte[] publicKeyBytes, KeyBlobMagicNumber keyBlobMagicNumber)
        {
            if (publicKeyBytes.Length % 2 != 0)
                throw new ArgumentException($"Key data length: {publicKeyBytes.Length} is not valid", nameof(publicKeyBytes));

            List<byte> keyBlob = new();

            var magicVersion = BitConverter.GetBytes((uint)keyBlobMagicNumber);

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(magicVersion);
            }

            var bytesParamData = BitConverter.GetBytes((uint)(publicKeyBytes.Length / 2));

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytesParamData);
            }

            keyBlob.AddRange(magicVersion);
            keyBlob.AddRange(bytesParamData);
            keyBlob.AddRange(publicKeyBytes);

            return CngKey.Import(keyBlob.ToArray(), CngKeyBlobFormat.EccPublicBlob);
        }

        /// <summary>
        /// Converts a array to CngKeyTinySeP256 (valid for all key types).
        /// </summary>
        /// <param name="privateKeyBytes">The key as a byte array.</param>
        /// <param name="keyBlobMagicNumber">The public key type which must be valid in <see cref="KeyBlobMagicNumber"/>.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Key data length is not valid</exception>
        public static CngKey ToPrivateKey(this byte[] privateKeyBytes, KeyBlobMagicNumber keyBlobMagicNumber)
        {
            if (privateKeyBytes.Length % 3 != 0)
                throw new ArgumentException($"Key data length: {privateKeyBytes.Length} is not valid", nameof(privateKeyBytes));

            List<byte> keyBlob = new();

            var magicVersion = BitConverter.GetBytes((uint)keyBlobMagicNumber);

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(magicVersion);
            }

            var bytesParamData = BitConverter.GetBytes((uint)(privateKeyBytes.Length / 3));

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytesParamData);
            }

            keyBlob.AddRange(magicVersion);
            keyBlob.AddRange(bytesParamData);
            keyBlob.AddRange(privateKeyBytes);

            return CngKey.Import(keyBlob.ToArray(), CngKeyBlobFormat.EccPrivateBlob);
        }

        /// <summary>
        /// Converts a CngKeyTinySeP256 to a <see cref="PublicKey"/>.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static PublicKey ToPublicKey(this CngKey key, string name)
        {
            using (var sha256 = SHA256.Create())
            {
                return key.ToPublicKey(name, sha256.ComputeHash(Encoding.UTF8.GetBytes(name)));
            }
        }

        /// <summary>
        /// Converts a CngKeyTinySeP256 to a <see cref="PublicKey"/>.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="name">The name.</param>
        /// <param name="functionalId">The functional identifier (max. 32 bytes).</param>
        /// <returns></returns>
        public static PublicKey ToPublicKey(this CngKey key, string name, byte[] functionalId)
        {
            var blob = key.Export(CngKeyBlobFormat.EccPublicBlob);

            var type = new byte[4];
            Array.Copy(blob, 0, type, 0, type.Length);

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(type);
            }

            var keytype = BitConverter.ToUInt32(type, 0);

            var publicKey = new PublicKey()
            {
                KeyType = keytype,
                Name = name,
                FunctionalId = functionalId,
                Data = new byte[64]
                // Exclude the first 2 x 32 bit: magic number and key length
            };

            Array.Copy(blob, 8, publicKey.Data, 0, publicKey.Data.Length);

            return publicKey;
        }
    }
}
