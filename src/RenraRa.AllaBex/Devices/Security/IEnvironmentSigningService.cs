/*
 * Exposes a public key and signs byte data, both asynchronously.
 */
namespace RenraRa.AllaBex.Devices.Security;

public interface IEnvironmentSigningService
{
    Task<byte[]> GetPublicKeyAsync();

    Task<byte[]> SignAsync(byte[] data);
}
