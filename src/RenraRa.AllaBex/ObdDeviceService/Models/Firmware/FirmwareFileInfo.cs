/*
 * Carries a firmware file's name, version and MD5 bytes as settable properties.
 */
namespace RenraRa.AllaBex.ObdDeviceService.Models.Firmware
{
    public class FirmwareFileInfo
    {
        /// <summary>
        /// Starts every property empty rather than null, so a freshly built instance yields no
        /// nulls.
        /// </summary>
        public FirmwareFileInfo()
        {
            Name = string.Empty;
            Version = string.Empty;
            MD5 = new byte[] { };
        }

        public string Name { get; set; }
        public string Version { get; set; }
        public byte[] MD5 { get; set; }
    }
}
