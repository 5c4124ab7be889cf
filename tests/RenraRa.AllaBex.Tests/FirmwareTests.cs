using RenraRa.AllaBex.RwxDevice.FirmwareCommon;
using RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;
using RenraRa.AllaBex.RwxDevice.FirmwareGeneration;
using Xunit;

namespace RenraRa.AllaBex.Tests
{
    public class FirmwareTests : IDisposable
    {
        // The generated image is unsigned: its expansion asks no trusted key service for a key.
        private readonly FirmwareFolder folder = new();

        public void Dispose()
        {
            folder.Dispose();
        }

        [Fact]
        public async Task GeneratedImageExpandsToEveryFile()
        {
            var mbr = DefaultMasterBootRecord.GetReleaseMBR();

            var package = await Expander.ExpandImageAsync(mbr, Generator.GenerateImage(folder.Path, mbr), null);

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

            await Assert.ThrowsAsync<InvalidDataException>(() => Expander.ExpandImageAsync(mbr, image, null));
        }

        [Fact]
        public void AFileNameTooLongForTheMetadataIsRefused()
        {
            File.WriteAllBytes(Path.Combine(folder.Path, new string('n', 31) + ".bin"), new byte[10]);

            Assert.Throws<InvalidDataException>(() => Generator.GenerateImage(folder.Path, DefaultMasterBootRecord.GetReleaseMBR()));
        }

        [Fact]
        public void FlashEntriesAreEncryptedAsTheirDescriptorSays()
        {
            static string Entry(string encryption) =>
                $$"""[ { "Type": "FlashEntry", "Payload": { "Name": "logs.bin", "Sectors": 1, "Permissions": "TrivialReadWrite", "Encryption": "{{encryption}}" } } ]""";
            var descriptor = new FlashImageDescriptor();

            descriptor.Process(Entry("PLAIN"));

            Assert.Equal((byte)FirmwareContentEncryptionMode.None, descriptor.files[0].EncryptionMode);
            Assert.Throws<InvalidDataException>(() => new FlashImageDescriptor().Process(Entry("AES-CBC")));
        }
    }
}
