using System.Security.Cryptography;
using RenraRa.AllaBex.RwxDevice.FirmwareCommon;
using RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;
using RenraRa.AllaBex.RwxDevice.FirmwareGeneration;
using RenraRa.AllaBex.RWTrustedKeyServiceClient;
using Xunit;

namespace RenraRa.AllaBex.Tests
{
    public class FirmwareTests : IDisposable
    {
        private readonly FirmwareFolder folder = new();
        private readonly EnvironmentKey key = new();

        public void Dispose()
        {
            key.Ecdsa.Dispose();
            folder.Dispose();
        }

        [Fact]
        public async Task GeneratedImageExpandsToEveryFile()
        {
            var mbr = DefaultMasterBootRecord.GetReleaseMBR();

            var package = await Expander.ExpandImageAsync(mbr, Generator.GenerateImage(folder.Path, mbr), key);

            Assert.Equal(3u, package.PackageVersion);
            var expanded = Enumerable.Range(0, package.Count()).Select(package.GetItem);
            Assert.Equal(folder.Files, expanded.ToDictionary(e => e.FileSystemName, e => e.PlainText));
        }

        [Theory]
        [InlineData(200)]      // file metadata table
        [InlineData(0x10010)]  // first file's content
        public async Task ChangedImageIsRefused(int offset)
        {
            var mbr = DefaultMasterBootRecord.GetReleaseMBR();
            var image = Generator.GenerateImage(folder.Path, mbr);
            image[offset] ^= 1;

            await Assert.ThrowsAsync<InvalidDataException>(() => Expander.ExpandImageAsync(mbr, image, key));
        }

        [Fact]
        public async Task SignedImageVerifiesWithTheEnvironmentKey()
        {
            var mbr = DefaultMasterBootRecord.GetReleaseMBR();
            var image = Generator.GenerateImage(folder.Path, mbr);
            key.Ecdsa.SignData(image, 0, 64, HashAlgorithmName.SHA256).CopyTo(image, 64);

            await Expander.ExpandImageAsync(mbr, image, key);

            image[100] ^= 1;
            await Assert.ThrowsAsync<CryptographicException>(() => Expander.ExpandImageAsync(mbr, image, key));
        }

        [Fact]
        public void MasterBootRecordReadsBackFromItsBytes()
        {
            var bytes = DefaultMasterBootRecord.GetReleaseMBR().Serialize();
            var mbr = new MasterBootRecord();

            mbr.Deserialize(bytes);

            Assert.Equal(720, bytes.Length);
            Assert.Equal(bytes, mbr.Serialize());
            Assert.Equal(mbr.FindMetadataPartition().EndAddress + 1, mbr.FindImageContentPartition().StartAddress);
            mbr.Deserialize(Enumerable.Repeat((byte)0xFF, 720).ToArray());
            Assert.Throws<KeyNotFoundException>(() => mbr.FindMetadataPartition());
        }

        private sealed class EnvironmentKey : IRWTrustedKeyServiceClient
        {
            public ECDsa Ecdsa { get; } = ECDsa.Create(ECCurve.NamedCurves.nistP256);

            public Task<byte[]> GetEnvironmentPublicKey()
            {
                var q = Ecdsa.ExportParameters(false).Q;
                return Task.FromResult(q.X.Concat(q.Y).ToArray());
            }

            public Task<byte[]> GetWiFiChannelKey(Guid deviceId, bool ignoreCache = false) => throw new NotSupportedException();
            public Task<byte[]> SignWithEnvironmentKey(byte[] data) => throw new NotSupportedException();
            public Task<byte[]> SignWithRootKey(byte[] data) => throw new NotSupportedException();
            public Task<byte[]> GetRootPublicKey() => throw new NotSupportedException();
        }
    }
}
