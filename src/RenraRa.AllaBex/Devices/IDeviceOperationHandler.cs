/*
 * Handles one device operation given its context, with cancellation.
 */
namespace RenraRa.AllaBex.Devices;

public interface IDeviceOperationHandler
{
    Task HandleAsync(DeviceOperationContext context, CancellationToken cancellationToken);
}
