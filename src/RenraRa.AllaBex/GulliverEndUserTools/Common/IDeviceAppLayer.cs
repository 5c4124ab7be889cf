namespace RenraRa.AllaBex.GulliverEndUserTools.Common
{
    using System.Threading.Tasks;
    using RenraRa.AllaBex.RwxDevice;
    using RenraRa.AllaBex.RwxDevice.Model;
    using RenraRa.AllaBex.RwxDevice.Model.Wifi;

    /// <summary>
    /// The device logic under the main window.
    /// </summary>
    public interface IDeviceAppLayer
    {
        event DeviceAppLayer.SelectDevice? RaiseSelectDevice;
        event DeviceAppLayer.ClearDevice? RaiseClearDevice;
        event DeviceAppLayer.UpdateWifiStatus? RaiseUpdateWifiStatus;
        event DeviceAppLayer.ShowWiFiScanResult? RaiseShowWiFiScanResult;
        event DeviceAppLayer.ShowWiFiSettingsPincode? RaiseShowWiFiSettingsPincode;
        event DeviceAppLayer.UpdateProgress? RaiseUpdateProgress;
        event DeviceAppLayer.UpdateStarted? RaiseUpdateStarted;
        event DeviceAppLayer.UpdateCompleted? RaiseUpdateCompleted;
        event DeviceAppLayer.ShowError? RaiseShowError;
        event DeviceAppLayer.ShowMessage? RaiseShowMessage;

        IBaseRwxDevice? SelectedDevice { get; }

        void Shutdown();

        Task UpdateConnectedDevice();

        Task SelectWifi(WiFiNetwork selectedNetwork, string? password = null);

        Task SetEnterpriseWifi(WPAEnterpriseAuth authDetails);

        Task SetWifiSettingsPin(int pin);
    }
}
