using System.Collections.Concurrent;
using RenraRa.AllaBex.RwxDevice;

namespace RenraRa.AllaBex.GulliverPlatformCommon.Interfaces
{
    /// <summary>
    /// The application's windows by name, each with the device manager it shows. This program has one: its
    /// <see cref="RwxDeviceManager"/>, which enters itself here.
    /// </summary>
    public interface IApplicationUIInterface
    {
        static ConcurrentDictionary<string, IApplicationUIInterface> WindowsList { get; } = new ConcurrentDictionary<string, IApplicationUIInterface>();

        IRwxDeviceManager DeviceManager { get; }
    }
}
