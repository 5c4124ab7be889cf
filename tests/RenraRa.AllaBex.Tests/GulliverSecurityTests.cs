using System.Security.Cryptography;
using RenraRa.AllaBex.GulliverSecurity.Helpers;
using RenraRa.AllaBex.GulliverSecurity.Models;
using RenraRa.AllaBex.GulliverSecurity.Services.SymmetricKeyCrypto;
using RenraRa.AllaBex.RwxDevice.FirmwareCommon;
using Xunit;

namespace RenraRa.AllaBex.Tests
{
    public class GulliverSecurityTests
    {
        [Theory]
        [InlineData(FirmwareContentKeyIndexes.AES_GCM_ENCRYPTION_ID)] // OTFDEC key 0 as it is
        [InlineData(0x41)]                                            // derived from the aux 1 key
        public async Task AesGcmEncryptsAndDecryptsWithTheDeviceKeys(byte keyIndex)
        {
            using var keys = new Keys("RW5-0001", new KeysLoader());
            await keys.Initialize();
            var aes = new AES_GCM(keys);
            var nonce = RandomNumberGenerator.GetBytes(12);
            var data = RandomNumberGenerator.GetBytes(100);

            var cipher = aes.Encrypt(keyIndex, nonce, data, out var tag);

            Assert.Equal(32, tag.Length);
            Assert.Equal(data, aes.Decrypt(keyIndex, nonce, cipher, tag));
            tag[0] ^= 1;
            Assert.ThrowsAny<CryptographicException>(() => aes.Decrypt(keyIndex, nonce, cipher, tag));
        }

        [Fact]
        public void SigningRequestCarriesTheHashOfTheData()
        {
            var data = RandomNumberGenerator.GetBytes(64);

            Assert.Equal(SHA256.HashData(data), data.SigningRequestData());
            Assert.Throws<ArgumentException>(() => Array.Empty<byte>().SigningRequestData());
        }

        private sealed class KeysLoader : IKeysLoader
        {
            public Task<SecurityFlashStorage> GetSecurityFlashStorage(string sn) => Task.FromResult(new SecurityFlashStorage
            {
                TampKeys = new TamperKeys { AuxKey1 = RandomNumberGenerator.GetBytes(32), AuxKey2 = RandomNumberGenerator.GetBytes(32) },
                OTFKeys = new OTFDECKeys { OTFDECKey0 = RandomNumberGenerator.GetBytes(32) },
                ESP32Keys = new ESP32Keys(),
            });
        }
    }
}
