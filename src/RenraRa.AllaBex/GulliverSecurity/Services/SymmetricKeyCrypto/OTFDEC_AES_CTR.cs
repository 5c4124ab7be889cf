using RenraRa.AllaBex.GulliverSecurity.Models;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace RenraRa.AllaBex.GulliverSecurity.Services.SymmetricKeyCrypto
{
    public class OTFDEC_AES_CTR
    {
        // Use ECB mode as we encrypt/decrypt blocks on a one by one basis and as we do not have blocks of multiple of 16 bytes, ECB algorithm is needed.
        // Use Zeros padding as blocks smaller than 16 bytes should not be padded.
        // The CTR mode will be implemented "in parts" to be able to decrypt block by block.
        private readonly SymmetricAlgorithm _symmetricAlgorithm = CreateAlgorithm();

        private readonly Keys keys;

        public OTFDEC_AES_CTR(Keys keys)
        {
            this.keys = keys;
        }

        private byte[] IVToBytes(uint data)
        {
            byte[] bytes = BitConverter.GetBytes(data);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        private byte[] GenerateIV(ulong nonce, ushort version, byte region_id, uint abs_flash_pos)
        {
            var iv = new uint[]
            {
                (uint)(region_id & 0x03) << 28 | abs_flash_pos >> 4,
                version,
                (uint)(nonce),
                (uint)(nonce >> 32)
            }.SelectMany(IVToBytes).ToArray();

            Array.Reverse(iv);
            return iv;
        }

        private static SymmetricAlgorithm CreateAlgorithm()
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.Zeros;
            return aes;
        }
    }
}
