/*
 * Reads and stores metadata bytes for a software package by name.
 */
namespace RenraRa.AllaBex.Devices.Security;

public interface ISoftwarePackageMetadataProvider
{
    Task<byte[]> GetMetadataAsync(string packageName);

    Task StoreMetadataAsync(string packageName, byte[] metadata);
}
