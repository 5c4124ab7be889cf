using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.RwxDevice;

/// <summary>
/// The connected RWx devices and the current one.
/// </summary>
public interface IRwxDeviceManager
{
    event EventHandler<DeviceEventArgs>? DeviceConnected;

    event EventHandler<DeviceEventArgs>? DeviceDisconnected;

    IEnumerable<IRwxDevice> Devices { get; }

    IRwxDevice CurrentDevice { get; }

    bool SelectDevice(Guid deviceId);

    bool TryGetDevice(Guid id, out IRwxDevice device);

    Task<IRwxDevice> WaitForDeviceReconnection(string serialNumber, CancellationToken cancellationToken = default);
}

/// <summary>
/// A device manager that devices can be added to and removed from.
/// </summary>
public interface IRwxMutableDeviceManager : IRwxDeviceManager
{
    bool Add(IRwxDevice device);

    void Remove(Guid id);
}
