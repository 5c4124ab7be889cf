using System.Security.Cryptography;
using RenraRa.AllaBex.RwxDevice.FirmwareCommon;

namespace RenraRa.AllaBex.Tests
{
    /// <summary>
    /// A firmware folder for <c>Generator.GenerateImage</c>: two files and an image_descriptor.json (no fonts)
    /// that adds the "nvdata" flash entry.
    /// </summary>
    public sealed class FirmwareFolder : IDisposable
    {
        private const string Descriptor = """
            [ { "Type": "Header", "Payload": { "Version": 3 } },
              { "Type": "FlashEntry", "Payload": { "Name": "nvdata", "Sectors": 2, "Permissions": "DoubleBufferReadWrite" } } ]
            """;

        public FirmwareFolder()
        {
            File.WriteAllBytes(System.IO.Path.Combine(Path, "app.bin"), Files["app.bin"]);
            File.WriteAllBytes(System.IO.Path.Combine(Path, "boot.cfg"), Files["boot.cfg"]);
            File.WriteAllText(System.IO.Path.Combine(Path, "image_descriptor.json"), Descriptor);
        }

        public string Path { get; } = Directory.CreateTempSubdirectory().FullName;

        /// <summary>Every file of the package by name, with its content.</summary>
        public Dictionary<string, byte[]> Files { get; } = new()
        {
            ["app.bin"] = RandomNumberGenerator.GetBytes(5000),
            ["boot.cfg"] = RandomNumberGenerator.GetBytes(100),
            ["nvdata"] = new byte[2 * FirmwareDefinitions.FLASH_ERASABLE_SECTOR_SIZE],
        };

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
