using System;
using System.Security.Cryptography;

namespace RenraRa.AllaBex.GulliverPlatformCommon.SignatureVerification
{
    /// <summary>
    /// ECDSA P-256 / SHA-256 signature check of the trusted key service's signatures.
    /// </summary>
    public static class VerifySignature
    {
        /// <summary>
        /// Verifies <paramref name="signature"/> (r | s, 64 bytes) of <paramref name="length"/> bytes of
        /// <paramref name="data"/> from <paramref name="offset"/> with <paramref name="key"/> (public point X | Y, 64 bytes).
        /// </summary>
        /// <exception cref="CryptographicException">The signature does not match.</exception>
        public static void Verify(byte[] data, int offset, int length, byte[] signature, byte[] key)
        {
            using ECDsa ecdsa = ECDsa.Create(new ECParameters
            {
                Curve = ECCurve.NamedCurves.nistP256,
                Q = new ECPoint { X = key[..32], Y = key[32..64] }
            });

            if (!ecdsa.VerifyData(data, offset, length, signature, HashAlgorithmName.SHA256))
                throw new CryptographicException("Signature verification failed");
        }
    }
}
