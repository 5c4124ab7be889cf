/*
 * Base device contract that adds connection progress, a settable status and the connection type to
 * the device and connection capabilities.
 */
using RenraRa.AllaBex.Devices;
using RenraRa.AllaBex.RwxDevice.Model;

namespace RenraRa.AllaBex.RwxDevice;

public interface IBaseRwxDevice : IDevice, IConnectable
{

    bool IsConnecting { get; }
    DeviceStatus State { get; set; }

    string ConnectionType { get; }
}
