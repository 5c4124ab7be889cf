using RenraRa.AllaBex.Devices;
using RenraRa.AllaBex.RwxDevice.Model;
using RenraRa.AllaBex.RwxDevice.Model.Wifi;
using RenraRa.AllaBex.RwxUI.Model;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.RwxDevice;

/// <summary>
/// An RWx device on a live link: its command set.
/// </summary>
public interface IRwxDevice : IBaseRwxDevice, IBaseDevice
{
    Task<DeviceStatus> GetStatusAsync(CancellationToken cancellationToken = default);

    Task RebootExtendedDFUAsync(CancellationToken cancellationToken = default);

    Task<TaskInfo> GetTaskStatusAsync(string taskName, CancellationToken cancellationToken = default);

    Task<TaskInfo> StopTaskAsync(string taskName, CancellationToken cancellationToken = default);

    Task<TaskInfo> StartTaskAsync(string taskName, int function, CancellationToken cancellationToken = default);

    Task DispatchEventAsync(RwxEvent @event, CancellationToken cancellationToken = default);

    IDisposable WhenEventReceived<T>(string name, Func<RwxEvent<T>, Task> handler);

    Task<DeviceSettings> GetDeviceSettingsAsync(CancellationToken cancellationToken = default);

    Task<DeviceSettings> SetRegisteredAsync(bool enable, CancellationToken cancellationToken = default);

    Task<DeviceSettings> SetWiFiSettingsPincode(int pincode, CancellationToken cancellationToken = default);

    Task<WiFiScanResult> ScanWiFiNetworksAsync(CancellationToken cancellationToken = default);

    Task RefreshScanWiFiNetworksAsync(CancellationToken cancellationToken = default);

    Task<WiFiStatus> GetWiFiStatusAsync(CancellationToken cancellationToken = default);

    Task RefreshWiFiStatusAsync(CancellationToken cancellationToken = default);

    Task ConnectToWiFiAsync(WiFiConnectionRequest connectionInfo, CancellationToken cancellationToken = default);

    Task<BlobData> WiFiParamsAsync(string operation, BlobData blob, CancellationToken cancellationToken = default);

    IDisposable WhenWiFiStatusReceived(Func<WiFiStatus, Task> handler);

    IDisposable WhenWiFiScanResultReceived(Func<WiFiScanResult, Task> handler);
}
