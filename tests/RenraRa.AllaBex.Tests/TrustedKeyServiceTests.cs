using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using RenraRa.AllaBex.RwxDevice.FirmwareCommon;
using RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;
using RenraRa.AllaBex.RwxDevice.FirmwareGeneration;
using RenraRa.AllaBex.RWTrustedKeyServiceClient;
using Xunit;

namespace RenraRa.AllaBex.Tests
{
    public class TrustedKeyServiceTests
    {
        [Fact]
        public async Task PackageSignedByTheServiceVerifiesWithItsEnvironmentKey()
        {
            await using var server = await StubServerFixture.StartAsync();
            var client = server.BuildServices(new[] { "RWTrustedKeyService" },
                    (services, configuration) => services.AddRWTrustedKeyServiceClient(configuration))
                .GetRequiredService<IRWTrustedKeyServiceClient>();
            using var folder = new FirmwareFolder();
            var mbr = DefaultMasterBootRecord.GetReleaseMBR();
            var package = await Expander.ExpandImageAsync(mbr, Generator.GenerateImage(folder.Path, mbr), client);
            Encrypt(package);
            package.ReallocateFlashAddress(new FlashSpaceAllocator(mbr));
            var image = Serialization.GetData(await package.GetRawCiphertext(client));

            var signed = await Expander.ExpandImageAsync(mbr, image, client);
            Assert.Equal(package.GetItem(0).CipherText, signed.GetItem(0).CipherText);
            image[127] ^= 1; // last byte of the signature
            await Assert.ThrowsAsync<CryptographicException>(() => Expander.ExpandImageAsync(mbr, image, client));
        }

        // What the cryptography unit does before the package is signed: AES-GCM of each file, padded to 16 bytes.
        private static void Encrypt(FirmwarePackage package)
        {
            using var aes = new AesGcm(RandomNumberGenerator.GetBytes(32), 16);
            foreach (var entry in Enumerable.Range(0, package.Count()).Select(package.GetItem))
            {
                entry.Nonce = (ulong)Random.Shared.NextInt64(1, long.MaxValue);
                var plainText = entry.PlainText.Concat(new byte[-entry.PlainText.Length & 15]).ToArray();
                var cipherText = new byte[plainText.Length];
                var tag = new byte[32];
                aes.Encrypt(BitConverter.GetBytes(entry.Nonce).Concat(new byte[4]).ToArray(), plainText, cipherText, tag.AsSpan(0, 16));
                entry.SetCipherText(cipherText, tag);
            }
        }
    }
}
