using System.ComponentModel.DataAnnotations;

namespace RenraRa.AllaBex.ObdDeviceService.Models
{
    /// <summary>
    /// One production test run for a device. Each test flag is nullable. Success() treats null as
    /// passed, so only an explicit false fails the run.
    /// </summary>
    public class ProductionTestResult
    {
        public ProductionTestResult()
        {
            // Defaulted to empty so the non-nullable property is never null when the client omits
            // it.
            TestFirmwareVersion = string.Empty;
        }
        /// <summary>
        /// Database: production_test_result.result_id
        /// </summary>        
        public DateTimeOffset? TestDateTime { get; set; }
        /// <summary>
        /// Database: test_duration, mandatory
        /// </summary>
        [Required]
        public TimeSpan TestDuration { get; set; }
        /// <summary>
        /// Database: station_number, mandatory
        /// </summary>
        [Required]
        public int StationNumber { get; set; }
        /// <summary>
        /// Database: production_id, mandatory
        /// </summary>
        [Required]
        public Guid ProductionId { get; set; }
        /// <summary>
        /// Database: ftdi_interface_test
        /// </summary>
        public bool? FtdiInterfaceTest { get; set; }
        /// <summary>
        /// Database: stm32bootloader_test
        /// </summary>
        public bool? Stm32BootloaderTest { get; set; }
        /// <summary>
        /// Database: power_obd_test
        /// </summary>
        public bool? PowerObdTest { get; set; }
        /// <summary>
        /// Database: power_usb_test
        /// </summary>
        public bool? PowerUsbTest { get; set; }
        /// <summary>
        /// Database: red_led_test
        /// </summary>
        public bool? RedLedTest { get; set; }
        /// <summary>
        /// Database: green_led_test
        /// </summary>
        public bool? GreenLedTest { get; set; }
        /// <summary>
        /// Database: blue_led_test
        /// </summary>
        public bool? BlueLedTest { get; set; }
        /// <summary>
        /// Database: ftdi_cbus0_test
        /// </summary>
        public bool? FtdiCBus0Test { get; set; }
        /// <summary>
        /// Database: ftdi_cbus1_test
        /// </summary>
        public bool? FtdiCBus1Test { get; set; }
        /// <summary>
        /// Database: ftdi_cbus2_test
        /// </summary>
        public bool? FtdiCBus2Test { get; set; }
        /// <summary>
        /// Database: ftdi_cbus3_test
        /// </summary>
        public bool? FtdiCBus3Test { get; set; }
        /// <summary>
        /// Database: init_can_channel_test
        /// </summary>
        public bool? InitCANChannelTest { get; set; }
        /// <summary>
        /// Database: can_loopback_test
        /// </summary>
        public bool? CANLoopbackTest { get; set; }
        /// <summary>
        /// Test Firmware version
        /// </summary>
        public string TestFirmwareVersion { get; set; }
    }
}
