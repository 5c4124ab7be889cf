using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace RenraRa.AllaBex.ObdDeviceService.Models
{
    /// <summary>
    /// Request and stored shape of a device. DeviceId is excluded from JSON, so it is never read
    /// from or written to a request body.
    /// </summary>
    public class ObdDevice
    {
        /// <summary>
        /// Empty-string defaults keep the non-nullable properties non-null. Validate and [Required]
        /// still reject an empty SerialNo or ProductType.
        /// </summary>
        public ObdDevice()
        {
            SerialNo = string.Empty;
            // Validate treats ProductType as a product type name such as "OBDSnoop", matched
            // case-insensitively, and it requires Variant only for OBDSnoop devices.
            ProductType = string.Empty;
            ReleaseApplicationVersion = string.Empty;
            ReleaseBootloaderVersion = string.Empty;
        }

        /// <summary>
        /// Database :starId
        /// </summary>
        [JsonIgnore]
        public Guid? DeviceId { get; set; }
        /// <summary>
        /// Database: serial_no, mandatory, maximal length == 20
        /// </summary>
        [Required, MaxLength(20)]
        public string SerialNo { get; set; }
        /// <summary>
        /// Device type Guid as string
        /// </summary>
        [Required]
        public string ProductType { get; set; }
        /// <summary>
        /// Device variant name
        /// </summary>
        [MaxLength(100)]
        public string? Variant { get; set; }
        /// <summary>
        /// Database: production_id, mandatory
        /// </summary>
        [Required]
        public Guid ProductionId { get; set; }
        /// <summary>
        /// Database: aes_keys_loaded
        /// </summary>
        public bool? AesKeysLoaded { get; set; }
        /// <summary>
        /// Database: stm32_bootlader_disabled
        /// </summary>
        public bool? Stm32BootloaderDisabled { get; set; }
        /// <summary>
        /// Database: release_bootlader_version
        /// </summary>
        public string? ReleaseBootloaderVersion { get; set; }
        /// <summary>
        /// Database: release_application_version
        /// </summary>
        public string? ReleaseApplicationVersion { get; set; }
        /// <summary>
        /// Database: vid_pid_programmed
        /// </summary>
        public bool VidPidProgrammed { get; set; }
    }
}
