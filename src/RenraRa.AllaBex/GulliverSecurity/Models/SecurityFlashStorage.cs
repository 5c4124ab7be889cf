namespace RenraRa.AllaBex.GulliverSecurity.Models
{
    /// <summary>
    /// Keys held in the security flash of a device.
    /// </summary>
    public class SecurityFlashStorage
    {
        public TamperKeys TampKeys { get; set; }

        public OTFDECKeys OTFKeys { get; set; }

        public ESP32Keys ESP32Keys { get; set; }
    }

    public class TamperKeys
    {
        public byte[] AuxKey1 { get; set; }

        public byte[] AuxKey2 { get; set; }
    }

    public class OTFDECKeys
    {
        public byte[] OTFDECKey0 { get; set; }

        public byte[] OTFDECKey1 { get; set; }

        public byte[] OTFDECKey2 { get; set; }

        public byte[] OTFDECKey3 { get; set; }
    }

    public class ESP32Keys
    {
        public byte[] ESP32Key0 { get; set; }

        public byte[] ESP32Key1 { get; set; }
    }
}
