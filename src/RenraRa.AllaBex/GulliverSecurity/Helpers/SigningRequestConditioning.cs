/*
 * Turns file data into the bytes of a signing request. The data is checked for null and for being
 * empty, hashed with SHA-256, and only that digest is set on an HSMSigningRequest before it is
 * serialized with ToBytes.
 */
using RenraRa.AllaBex.Common.Extensions;
using RenraRa.AllaBex.GulliverSecurity.Models;
using System;
using System.Security.Cryptography;

namespace RenraRa.AllaBex.GulliverSecurity.Helpers
{
    public static class SigningRequestConditioning
    {
        /// <summary>
        /// Creates a <see cref="HSMSigningRequest"/> from file data.
        /// </summary>
        /// <param name="fileData">The file data.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">fileData</exception>
        /// <exception cref="System.ArgumentException">fileData is empty</exception>
        public static byte[] SigningRequestData(this byte[] fileData)
        {
            if (fileData == null)
                throw new ArgumentNullException(nameof(fileData));

            // An empty array is rejected, even though a SHA-256 digest of zero bytes could be
            // computed.
            if (fileData.Length == 0)
                throw new ArgumentException("fileData is empty", nameof(fileData));

            using var sha256 = SHA256.Create();

            // Only the SHA256 property is set here, so the file contents are never copied into the
            // request.
            var req = new HSMSigningRequest
            {
                SHA256 = sha256.ComputeHash(fileData)
            };

            return req.ToBytes();
        }
    }
}
