/*
 * Registers async handlers for device errors, optionally narrowed by operation and id, and for
 * serialization errors; each registration returns an IDisposable.
 */
using System.Runtime.Serialization;

namespace RenraRa.AllaBex.Devices;

public interface IDeviceErrorReceiver
{
    IDisposable WhenErrorReceived(Func<DeviceException, Task> handler);

    IDisposable WhenErrorReceived(string operation, Guid? id, Func<DeviceException, Task> handler);

    IDisposable WhenErrorReceived(string operation, Func<DeviceException, Task> handler);

    IDisposable WhenSerializationErrorReceived(Func<SerializationException, Task> handler);
}
