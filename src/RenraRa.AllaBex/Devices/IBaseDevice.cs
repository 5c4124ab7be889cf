using RenraRa.AllaBex.Devices.Extensibility;

namespace RenraRa.AllaBex.Devices;

/// <summary>
/// Reference to a connectable device, representing a set of common functions for all devices.
/// </summary>
public interface IBaseDevice : IDevice, IConnectable, IDeviceMessenger, IIdentifiable, IDeviceErrorReceiver, IDisposableOwner, IExtensible, IDisposable
{
    Task<TResult> ExecuteAsync<TResult>(string operation, CancellationToken cancellationToken = default);

    /// <summary>
    /// Operations are named by string; this overload also sends a payload with the request.
    /// </summary>
    Task<TResult> ExecuteAsync<TResult>(string operation, object payload, CancellationToken cancellationToken = default);
}
