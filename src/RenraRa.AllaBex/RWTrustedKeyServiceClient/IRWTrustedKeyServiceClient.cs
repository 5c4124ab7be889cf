/*
 * Declares the key-service operations: fetching a per-device WiFi channel key, signing bytes with
 * the environment or root key, and reading their public keys.
 */
using System;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.RWTrustedKeyServiceClient
{
    public interface IRWTrustedKeyServiceClient
    {
        Task<byte[]> GetWiFiChannelKey(Guid deviceId, bool ignoreCache = false);
        Task<byte[]> SignWithEnvironmentKey(byte[] data);
        Task<byte[]> SignWithRootKey(byte[] data);
        Task<byte[]> GetEnvironmentPublicKey();
        Task<byte[]> GetRootPublicKey();
    }
}
