/*
 * Accepts device operation definitions for registration.
 */
namespace RenraRa.AllaBex.Devices;

public interface IOperationRegistry
{
    void RegisterOperation(DeviceOperation operation);
}
