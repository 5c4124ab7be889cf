/*
 * Holds symmetric key material loaded for one serial number and hands out keys by a one-byte
 * identifier. Initialize must complete before GetKey, or every key-backed family throws
 * InvalidOperationException; it wipes earlier keys, awaits the loader's flash storage and keeps
 * references to the arrays it returns. GetKey uses bits 4–6 of the identifier to choose a family:
 * ESP32 and AUX identifiers derive a key by HMAC-SHA256, and OTF identifiers return a copy of a
 * stored key. Dispose and a repeated Initialize zero the held arrays before dropping them.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.GulliverSecurity.Services.SymmetricKeyCrypto;

public sealed class Keys : IDisposable
{
    /// <summary>
    /// Family codes are compared against identifier &amp; 0x70, so bit 7 and the low nibble do not
    /// affect the family.
    /// </summary>
    private const int KEY_SERVICE_TYPE_PF_ESP32_CA = 0x10;
    private const int KEY_SERVICE_TYPE_PF_ESP32_WIFI = 0x20;
    private const int KEY_SE_IOP = 0x30;
    private const int KEY_SERVICE_TYPE_AUX1 = 0x40;
    private const int KEY_SERVICE_TYPE_AUX2 = 0x50;
    private const int KEY_OTF_DECRYPTION = 0x60;
    private const int KEY_FROM_SVK = 0x70;

    public Keys(string serialNumber, IKeysLoader loader)
    {
        this.SerialNumber = serialNumber;
        this.loader = loader;
    }

    public string SerialNumber { get; private set; }
    private readonly IKeysLoader loader;

    private byte[] AuxKey1;
    private byte[] AuxKey2;
    private byte[] OTFDECKey0;
    private byte[] OTFDECKey1;
    private byte[] OTFDECKey2;
    private byte[] OTFDECKey3;
    private byte[] ESP32Key0;
    private byte[] ESP32Key1;

    public void Dispose()
    {
        ClearKeys();
        GC.SuppressFinalize(this);
    }

    public byte[] GetKey(byte key)
    {
        // E.g. 0x23 and 0xA3 both select the ESP32 WiFi family, while 0x00 reaches the default and
        // throws ArgumentOutOfRangeException.
        int keyType = key & 0b01110000;
        switch (keyType)
        {
            case KEY_SERVICE_TYPE_PF_ESP32_CA:
                if (ESP32Key0 == null) throw new InvalidOperationException("ESP32Key0 key is not loaded");
                using (HMACSHA256 hmac = new HMACSHA256(ESP32Key0))
                {
                    // The whole identifier byte is the HMAC message, so each identifier in a
                    // family yields a different 32-byte key under the same master key; 0x23 and
                    // 0x24 differ.
                    return hmac.ComputeHash(new byte[] { key });
                }
            case KEY_SERVICE_TYPE_PF_ESP32_WIFI:
                if (ESP32Key1 == null) throw new InvalidOperationException("ESP32Key1 key is not loaded");
                using (HMACSHA256 hmac = new HMACSHA256(ESP32Key1))
                {
                    return hmac.ComputeHash(new byte[] { key });
                }

            case KEY_SERVICE_TYPE_AUX1:
                if (AuxKey1 == null) throw new InvalidOperationException("Aux1 key is not loaded");
                using (HMACSHA256 hmac = new HMACSHA256(AuxKey1))
                {
                    return hmac.ComputeHash(new byte[] { key });
                }
            case KEY_SERVICE_TYPE_AUX2:
                if (AuxKey2 == null) throw new InvalidOperationException("Aux2 key is not loaded");
                using (HMACSHA256 hmac = new HMACSHA256(AuxKey2))
                {
                    return hmac.ComputeHash(new byte[] { key });
                }
            case KEY_SE_IOP:
                throw new NotImplementedException("KeyDefs.KEY_SE_IOP");
            case KEY_FROM_SVK:
                throw new NotImplementedException("KeyDefs.KEY_FROM_SVK");

            case KEY_OTF_DECRYPTION:
                // The low nibble picks one of four stored keys: 0x62 returns OTFDECKey2, while
                // 0x64..0x6F throw ArgumentException.
                byte part = (byte)(key & 0b00001111);
                switch (part)
                {
                    case 0:
                        if (OTFDECKey0 == null)
                            throw new InvalidOperationException("OTFDECKey0 key is not loaded");

                        // A copy is returned, so callers cannot alter the held key and a later
                        // wipe does not clear the caller's copy.
                        return OTFDECKey0.ToArray();
                    case 1:
                        if (OTFDECKey1 == null)
                            throw new InvalidOperationException("OTFDECKey1 key is not loaded");

                        return OTFDECKey1.ToArray();
                    case 2:
                        if (OTFDECKey2 == null)
                            throw new InvalidOperationException("OTFDECKey2 key is not loaded");

                        return OTFDECKey2.ToArray();
                    case 3:
                        if (OTFDECKey3 == null)
                            throw new InvalidOperationException("OTFDECKey3 key is not loaded");

                        return OTFDECKey3.ToArray();
                    default:
                        throw new ArgumentException("invalid index");
                }

            default:
                throw new ArgumentOutOfRangeException(nameof(key));
        }
    }

    public async Task Initialize()
    {
        // Earlier keys are wiped before reloading; a key the loader returns as null stays null,
        // and GetKey then throws for that family.
        ClearKeys();
        var flashStorage = await this.loader.GetSecurityFlashStorage(SerialNumber);
        AuxKey1 = flashStorage.TampKeys.AuxKey1;
        AuxKey2 = flashStorage.TampKeys.AuxKey2;
        OTFDECKey0 = flashStorage.OTFKeys.OTFDECKey0;
        OTFDECKey1 = flashStorage.OTFKeys.OTFDECKey1;
        OTFDECKey2 = flashStorage.OTFKeys.OTFDECKey2;
        OTFDECKey3 = flashStorage.OTFKeys.OTFDECKey3;
        ESP32Key0 = flashStorage.ESP32Keys.ESP32Key0;
        ESP32Key1 = flashStorage.ESP32Keys.ESP32Key1;
    }

    private void ClearKeys()
    {
        // Arrays are zeroed in place before the references are dropped, so any other holder of the
        // same arrays sees zeros afterwards.
        if (AuxKey1 != null) Array.Clear(AuxKey1, 0, AuxKey1.Length);
        if (AuxKey2 != null) Array.Clear(AuxKey2, 0, AuxKey2.Length);
        if (OTFDECKey0 != null) Array.Clear(OTFDECKey0, 0, OTFDECKey0.Length);
        if (OTFDECKey1 != null) Array.Clear(OTFDECKey1, 0, OTFDECKey1.Length);
        if (OTFDECKey2 != null) Array.Clear(OTFDECKey2, 0, OTFDECKey2.Length);
        if (OTFDECKey3 != null) Array.Clear(OTFDECKey3, 0, OTFDECKey3.Length);
        if (ESP32Key0 != null) Array.Clear(ESP32Key0, 0, ESP32Key0.Length);
        if (ESP32Key1 != null) Array.Clear(ESP32Key1, 0, ESP32Key1.Length);

        AuxKey1 = null;
        AuxKey2 = null;
        OTFDECKey0 = null;
        OTFDECKey1 = null;
        OTFDECKey2 = null;
        OTFDECKey3 = null;
        ESP32Key0 = null;
        ESP32Key1 = null;
    }
}
