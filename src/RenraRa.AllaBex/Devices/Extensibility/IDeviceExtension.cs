/*
 * An extension that is attached to a device with its context, and is disposable.
 */
namespace RenraRa.AllaBex.Devices.Extensibility;

public interface IDeviceExtension : IDisposable
{
    void Attach(IBaseDevice device, DeviceContext context);
}
