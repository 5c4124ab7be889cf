/*
 * Base class for device extensions. Attach stores the device and its context before calling the
 * subclass's OnAttach hook, so Device and DeviceContext are already set when that hook runs.
 */
namespace RenraRa.AllaBex.Devices.Extensibility;

public abstract class DeviceExtension : IDeviceExtension
{
    protected IBaseDevice Device { get; private set; }

    protected DeviceContext DeviceContext { get; private set; }

    public void Attach(IBaseDevice device, DeviceContext context)
    {
        Device = device;
        DeviceContext = context;

        OnAttach();
    }

    protected abstract void OnAttach();

    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
