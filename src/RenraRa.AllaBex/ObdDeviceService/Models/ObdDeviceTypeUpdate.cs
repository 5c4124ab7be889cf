using System.ComponentModel.DataAnnotations;

namespace RenraRa.AllaBex.ObdDeviceService.Models
{
    /// <summary>
    /// Carries the same field limits as ObdDevice: SerialNo up to 20 chars, Variant up to 100, and
    /// ProductType required.
    /// </summary>
    public class ObdDeviceTypeUpdate
    {
        public ObdDeviceTypeUpdate()
        {
            SerialNo = string.Empty;
            ProductType = string.Empty;            
        }
        /// <summary>
        /// Database: production_id, mandatory
        /// </summary>
        [Required]
        public Guid ProductionId { get; set; }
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
    }
}
