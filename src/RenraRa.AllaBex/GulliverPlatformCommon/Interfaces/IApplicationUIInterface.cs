using System.Collections.Concurrent;
using RenraRa.AllaBex.RwxDevice;

namespace RenraRa.AllaBex.GulliverPlatformCommon.Interfaces
{
    /// <summary>
    /// Gives the application's user interface its devices. <see cref="WindowsList"/> holds the registered
    /// interfaces by name; each gives the <see cref="IRwxDeviceManager"/> of its devices.
    /// </summary>
    public interface IApplicationUIInterface
    {
        static ConcurrentDictionary<string, IApplicationUIInterface> WindowsList { get; } = new ConcurrentDictionary<string, IApplicationUIInterface>();

        IRwxDeviceManager DeviceManager { get; }
    }
}
