/*
 * Connects a device-manager UI to RWX and DFU-mode devices. Connect and disconnect events from the
 * injected RwxDeviceManager and the static DfuDeviceManager both lead to one handler pair. That
 * pair selects the first device that arrives, asks the API client whether it is registered, and
 * keeps WiFi subscriptions for it in a shared CompositeDisposable. A background loop polls WiFi
 * status while a connected device is selected. UpdateConnectedDevice downloads a package, enters
 * DFU, and writes a recovery bootloader first when needed before flashing. Results reach the UI
 * only through the Raise* events, and Shutdown cancels both token sources.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RenraRa.AllaBex.Common.Extensions;
using RenraRa.AllaBex.DfuDevice;
using RenraRa.AllaBex.GulliverEndUserTools.Common.Resources;
using RenraRa.AllaBex.GulliverEndUserTools.Common.Services;
using RenraRa.AllaBex.Messaging;
using RenraRa.AllaBex.Messaging.Disposables;
using RenraRa.AllaBex.MyKeysProApiClient;
using RenraRa.AllaBex.RwxDevice;
using RenraRa.AllaBex.RwxDevice.Model;
using RenraRa.AllaBex.RwxDevice.Model.Wifi;
using RenraRa.AllaBex.RWxCommon.Extensions;
using Microsoft.Extensions.Logging;

namespace RenraRa.AllaBex.GulliverEndUserTools.Common
{
    /// <summary>
    /// Main app logic from the DeviceManager View
    /// - apps should call out to this segmented logic
    /// </summary>
    public class DeviceAppLayer : IDeviceAppLayer
    {
        /// <summary>
        /// Every callback returns a Task so the UI handlers can be awaited in order. Each event is
        /// raised only after a null check, so raising one with no subscriber does nothing. With
        /// several subscribers, awaiting a multicast Task delegate waits only on the last handler's
        /// task.
        /// </summary>
        public delegate Task ClearDevice();
        public delegate Task SelectDevice(IBaseRwxDevice device, bool registered);
        public delegate Task ShowError(string title, string message);
        public delegate Task ShowMessage(string title, string message);
        public delegate Task ShowWiFiScanResult(WiFiScanResult scan);
        public delegate Task ShowWiFiSettingsPincode(int? wifiSettingsPin);
        public delegate Task UpdateCompleted();
        public delegate Task UpdateProgress(double value, string? message = null);
        public delegate Task UpdateStarted();
        public delegate Task UpdateWifiStatus(WiFiStatus status);

        // Main vars from the old app
        public event SelectDevice? RaiseSelectDevice;
        public event ClearDevice? RaiseClearDevice;
        public event UpdateWifiStatus? RaiseUpdateWifiStatus;
        public event ShowWiFiScanResult? RaiseShowWiFiScanResult;
        public event ShowWiFiSettingsPincode? RaiseShowWiFiSettingsPincode;
        public event UpdateProgress? RaiseUpdateProgress;
        public event UpdateStarted? RaiseUpdateStarted;
        public event UpdateCompleted? RaiseUpdateCompleted;
        public event ShowError? RaiseShowError;
        public event ShowMessage? RaiseShowMessage;
        /// <summary>
        /// Read-only view of the selection; only SetSelectedDevice and ClearSelectedDevice change
        /// the backing field.
        /// </summary>
        public IBaseRwxDevice? SelectedDevice { get => selectedDevice; }

        /// <summary>
        /// Passed to DfuDeviceManager.EnableProbe to stop DFU probing; the other source ends the
        /// WiFi loop and cuts short WiFi and DFU calls. Shutdown cancels both.
        /// </summary>
        private readonly CancellationTokenSource BackgroundDfuDetectionCancellation = new CancellationTokenSource();
        private readonly CancellationTokenSource ApplicationClosingCancellation = new CancellationTokenSource();

        private IBaseRwxDevice? selectedDevice;
        /// <summary>
        /// With a count of 1, this serialises SetSelectedDevice and ClearSelectedDevice, so a
        /// check-then-set on selectedDevice cannot interleave across their awaits.
        /// </summary>
        private readonly SemaphoreSlim? deviceSelectionLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Holds the WiFi status and scan subscriptions of the selected device; ClearSelectedDevice
        /// disposes them all at once.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private readonly RwxDeviceManager deviceManager;
        private readonly IMyKeysProApiClient myKeysProApiClient;
        private readonly IDfuPackageDownloader packageDownloader;
        private readonly ILogger<DeviceAppLayer> logger;


        // Converted vars from the main app
        public DeviceAppLayer(IRwxDeviceManager deviceManager, IMyKeysProApiClient myKeysProApiClient, IDfuPackageDownloader packageDownloader, ILogger<DeviceAppLayer> logger)
        {
            // Only the concrete RwxDeviceManager is accepted, because its DeviceConnected and
            // DeviceDisconnected events are used; any other implementation throws
            // ArgumentException here.
            this.deviceManager = (deviceManager as RwxDeviceManager) ?? throw new ArgumentException("DeviceManager is castable to RwxDeviceManager");
            this.myKeysProApiClient = myKeysProApiClient;
            this.packageDownloader = packageDownloader;
            this.logger = logger;
            this.deviceManager.DeviceConnected += OnDeviceConnected;
            this.deviceManager.DeviceDisconnected += OnDeviceDisconnected;

            // DFU-mode devices are reported through the same handlers, so a device rebooting into
            // DFU or back appears as a disconnect followed by a connect.
            DfuDeviceManager.DeviceConnected += OnDeviceConnected;
            DfuDeviceManager.DeviceDisconnected += OnDeviceDisconnected;
            DfuDeviceManager.EnableProbe(BackgroundDfuDetectionCancellation);

            // The loop runs as a discarded task; once the closing token is cancelled, its
            // Task.Delay throws OperationCanceledException, which ends that task.
            _ = BackgroundWifiStatusRefresh();
        }

        /// <summary>
        /// Both sources stay cancelled, so nothing here can restart probing or polling afterwards.
        /// </summary>
        public void Shutdown()
        {
            BackgroundDfuDetectionCancellation.Cancel();
            ApplicationClosingCancellation.Cancel();
        }

        private async Task BackgroundWifiStatusRefresh()
        {
            while(!ApplicationClosingCancellation.IsCancellationRequested)
            {
                // A connected selection is polled every 10 seconds. Otherwise the loop re-checks
                // every second, so a new selection is picked up within about a second.
                if(SelectedDevice != null && SelectedDevice.IsConnected)
                {
                    // Cancel is above task delay so that if cancelled it quits before doing a wifi status refresh after the app has closed
                    RefreshWifiStatus(ApplicationClosingCancellation.Token);
                    // RefreshWifiStatus is async void, so this delay starts at once rather than
                    // after the refresh finishes.
                    await Task.Delay( TimeSpan.FromSeconds(10), ApplicationClosingCancellation.Token );
                }
                else
                {
                    await Task.Delay(TimeSpan.FromSeconds(1), ApplicationClosingCancellation.Token);
                }
            }
        }

        /// <summary>
        /// Async void event handler, so every exception is caught here; anything escaping would not
        /// reach the event raiser. Full RWX devices are queried for status first so State is filled
        /// in for logging and selection.
        /// </summary>
        private async void OnDeviceConnected(object? sender, DeviceEventArgs e)
        {
            try
            {
                if(e.Device is IRwxDevice connectedDevice)
                {
                    // Devices from DFU mode are not IRwxDevice and skip this query, so their State
                    // is used as it stands.
                    await connectedDevice.GetStatusAsync();
                }

                if(e.Device is not null)
                {
                    DeviceStatus? info = e.Device.State;

                    // The first connecting device wins; SetSelectedDevice repeats this check under
                    // the lock, because two connects can pass it at the same time.
                    if (selectedDevice == null)
                    {
                        await SetSelectedDevice(e.Device);
                    }

                    logger.LogInformation("Device Connected {connectionType}: {hardwareType}, Serial No: {serialNumber}, SW: {applicationType}, v{applicationVersion}",
                        e.Device.ConnectionType,
                        info?.HardwareInfo?.Hardware,
                        e.Device.SerialNumber,
                        info?.SoftwareInfo?.ApplicationType,
                        info?.SoftwareInfo?.ApplicationVersion
                        );
                }

                // only the selected device's WiFi is shown
                if(e.Device is IRwxDevice rwxDevice && rwxDevice == selectedDevice)
                {
                    // Subscriptions are added only when this device ended up selected. On each
                    // status, a network scan is started and then the status is forwarded to the
                    // UI.
                    rwxDevice.WhenWiFiStatusReceived(async (status) =>
                    {   
                        // Not awaited; the scan outcome comes back through the
                        // WhenWiFiScanResultReceived subscription below, not from this call.
                        RefreshWifiNetworks();
                        if(RaiseUpdateWifiStatus != null)
                        {
                            await RaiseUpdateWifiStatus(status);
                        }
                    }).DisposeWith(disposables);

                    rwxDevice.WhenWiFiScanResultReceived(async (scan) =>
                    {
                        if(RaiseShowWiFiScanResult != null)
                        {
                            await RaiseShowWiFiScanResult(scan);
                        }
                    }).DisposeWith(disposables);
                }
            }
            catch (Exception ex)
            {
                // Errors from the status query, from selection (including the registration lookup)
                // and from subscribing all end up here.
                logger.LogError(ex, "Exception on connection of {serialNumber}", e.Device?.SerialNumber);
                if (RaiseShowError != null)
                {
                    await RaiseShowError("Device Error", ex.Message);
                }
            }
        }

        private void OnDeviceDisconnected(object? sender, DeviceEventArgs e)
        {
            if(e.Device != null)
            {
                try
                {
                    // Any exception thrown while formatting or writing this log entry is
                    // swallowed, so the selection can still be cleared below.
                    logger.LogInformation("Device Disconnected: {hardwareType}, Serial No: {serialNumber}",
                        e.Device.SerialNumber.RWxHardwareType(), e.Device.SerialNumber);
                }
                catch
                {

                }

                // Compared by serial number, not by object, so a disconnect event carrying a
                // different object for the same unit still clears the selection.
                if (selectedDevice != null && selectedDevice.SerialNumber.Equals(e.Device.SerialNumber))
                {
                    ClearSelectedDevice();
                }
            }
        }

        /// <summary>
        /// Selects a device under the lock. It returns early if a device is already selected, and
        /// leaves the selection empty if the serial number cannot be turned into a device id.
        /// </summary>
        private async Task SetSelectedDevice(IBaseRwxDevice device)
        {
            if (deviceSelectionLock != null) await deviceSelectionLock.WaitAsync();
            try
            {
                // another device connecting at the same time may have been selected meanwhile
                if (selectedDevice != null)
                {
                    return;
                }

                Guid deviceId;
                try
                {
                    // RWxDeviceId throws ArgumentException for a serial number it cannot convert;
                    // that case shows an error and selects nothing.
                    deviceId = device.SerialNumber.RWxDeviceId();
                }
                catch (ArgumentException)
                {
                    if(RaiseShowError != null)
                    {
                        await RaiseShowError.Invoke("Device Error","Device serial number not being detected correctly." +
                            "Unable to proceed with the device in this mode.");
                    }
                    return;
                }
                
                // First and foremost! Update the selected device slot.
                selectedDevice = device;

                // If this lookup throws, the exception leaves through the finally, which releases
                // the lock, and selectedDevice stays set to this device.
                bool registered = await myKeysProApiClient.IsDeviceRegisteredAsync(deviceId);

                if (device is IRwxDevice)
                {
                    try
                    {
                        // Writes the registration flag and reads back settings; their
                        // WiFiSettingsPincode, which may be null, is passed straight to the UI.
                        DeviceSettings settings = await ((IRwxDevice)device).SetRegisteredAsync(registered);
                        if (RaiseShowWiFiSettingsPincode != null)
                        {
                            await RaiseShowWiFiSettingsPincode(settings.WiFiSettingsPincode);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Older devices don't support the set registered flag, as the SW will fail
                        logger.LogWarning(ex, "Unable to set device registered flag. Likely old running device software. Error: {error}", ex.Message);
                    }

                }

                // The UI hears about the selection only after the registration result is known, so
                // both arrive together.
                if(RaiseSelectDevice != null)
                {
                    await RaiseSelectDevice(device, registered);
                }

                // Requests a first WiFi status right away instead of waiting for the background
                // loop's next pass.
                RefreshWifiStatus();
            }
            finally
            {
                deviceSelectionLock.Release();
            }
        }

        private async Task ClearSelectedDevice()
        {
            if (deviceSelectionLock != null) await deviceSelectionLock.WaitAsync();
            try
            {
                // Cleared first so that handlers running after this point no longer see the old
                // device as selected.
                selectedDevice = null;

                // Disposes the WiFi subscriptions, so no further status or scan events from the
                // departed device reach the UI.
                disposables.Clear();
                if(RaiseClearDevice != null) await RaiseClearDevice();
            }
            finally
            {
                deviceSelectionLock.Release();
            }
        }

        /// <summary>
        /// Runs the firmware update for the selected device. RaiseUpdateStarted comes first and
        /// RaiseUpdateCompleted always comes last from the finally. Any failure is logged, shown
        /// through RaiseShowError, and resets progress to 0.
        /// </summary>
        public async Task UpdateConnectedDevice()
        {
            try
            {
                if(RaiseUpdateStarted != null)
                {
                    await RaiseUpdateStarted();
                }

                // Throws InvalidOperationException for a non-production unit, which jumps to the
                // catch before any download.
                CheckConnectedDeviceIsProduction();

                if (RaiseUpdateProgress != null)
                {
                    await RaiseUpdateProgress(-1, "Downloading Data");
                }

                // These ideally should be in it's own app
                // Saved this in order to be able to re-enter the device after rebooting
                string serialNumber = selectedDevice.SerialNumber;

                // This image does not come from device
                byte[] latestImageBytes = await packageDownloader.GetLatestDfuPackageAsync(serialNumber);

                // Cancelled either when the app closes or after 2 minutes, whichever comes first.
                CancellationTokenSource dfuCTS = CancellationTokenSource.CreateLinkedTokenSource(
                    ApplicationClosingCancellation.Token,
                    new CancellationTokenSource(TimeSpan.FromMinutes(2/*GO-323*/)).Token);
                IBaseRwxDevice dfuDevice = await selectedDevice.EnterDFU(dfuCTS.Token);
                // A missing SoftwareInfo or ApplicationType counts as "Unknown" through the
                // null-coalescing true. Such a device gets the recovery bootloader before the
                // firmware.
                if (dfuDevice.State.SoftwareInfo?.ApplicationType?.Equals("Unknown", StringComparison.InvariantCultureIgnoreCase) ?? true)
                {

                    CancellationTokenSource bootloaderInstallCTS = CancellationTokenSource.CreateLinkedTokenSource(
                        ApplicationClosingCancellation.Token,
                        new CancellationTokenSource(TimeSpan.FromMinutes(5)).Token);
                    // The progress callback reports 0 for every step, so the UI shows only the
                    // stage name, while the log records the percentage.
                    await BasicDfuOperation.WriteBootloader(serialNumber, RecoveryBootloader.GetBytes(), RecoveryBootloader.GetOffset(), bootloaderInstallCTS.Token, async (_, e) =>
                    {
                        if (RaiseUpdateProgress != null)
                        {
                            await RaiseUpdateProgress(0, "Updating Bootloader");
                        }
                        logger.LogDebug("Bootloader Installation Progress: {progress}%", e.ProgressPercentage * 100);
                    });

                    // wait for device to return, as a crash can occur without the bootloader being recognised
                    do
                    {
                        // Polls every 3 seconds until a device with the saved serial is selected
                        // again (through OnDeviceConnected) or the 5-minute bootloader token
                        // fires. The delay itself is not cancellable, so the wait can run up to 3
                        // seconds past the timeout.
                        await Task.Delay(3000);
                        if (selectedDevice != null && selectedDevice.SerialNumber.Equals(serialNumber))
                        {
                            break; // it's found the device!
                        }
                    } while (!bootloaderInstallCTS.IsCancellationRequested);


                    // re-enter DFU
                    dfuCTS = CancellationTokenSource.CreateLinkedTokenSource(
                        ApplicationClosingCancellation.Token,
                        new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token);
                    // A fresh 2-minute token is used, since the first DFU token may already have
                    // run out during the bootloader write.
                    dfuDevice = await selectedDevice.EnterDFU(dfuCTS.Token);
                }

                if (RaiseUpdateProgress != null)
                {
                    await RaiseUpdateProgress(0, "Installing Firmware");
                }
                // Flashing is addressed by the DFU device's own serial number, which comes from
                // the object EnterDFU returned.
                if(dfuDevice != null)
                {
                    logger.LogInformation("Installing latest firmware");
                    CancellationTokenSource installCTS = CancellationTokenSource.CreateLinkedTokenSource(
                        ApplicationClosingCancellation.Token,
                        new CancellationTokenSource(TimeSpan.FromMinutes(5/*GO-323*/)).Token);

                    // ProgressPercentage is a fraction from 0 to 1 (the log multiplies it by 100),
                    // and it is forwarded unchanged; for example, 0.25 reaches the UI as 0.25 and
                    // logs as 25%.
                    await BasicDfuOperation.ResetFlash(dfuDevice.SerialNumber, latestImageBytes, installCTS.Token, async (_, e) =>
                                   {
                                       logger.LogDebug("Image Installation Progress: {progress}%", e.ProgressPercentage * 100);

                                       if (RaiseUpdateProgress != null)
                                       {
                                           await RaiseUpdateProgress(e.ProgressPercentage, "Installing Firmware");
                                       }
                                   });
                }

                if (RaiseUpdateProgress != null)
                {
                    // A value of 1 marks the end, matching the 0-to-1 scale used during
                    // installation.
                    await RaiseUpdateProgress(1, "Installation complete");
                }
                if (RaiseShowMessage != null)
                {
                    await RaiseShowMessage("Installation Complete", "Installation complete, please wait for device to install and restart. When complete it will re-connect to the PC automatically");
                }

            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Exception during update of {serialNumber}", selectedDevice?.SerialNumber);
                if (RaiseShowError != null)
                {
                    await RaiseShowError($"Error during: Installing latest firmware", ex.Message);
                }

                if (RaiseUpdateProgress != null)
                {
                    // Called without a message, so the default null is passed to the UI.
                    await RaiseUpdateProgress(0);
                }

            }
            finally
            {
                if (RaiseUpdateCompleted != null)
                {
                    await RaiseUpdateCompleted();
                }
            }
        }

        /// <summary>
        /// Throws only when the device reports a state whose environment is not production. A
        /// missing state or an environment that cannot be read is logged and treated as production,
        /// and no connected device just logs a warning and returns.
        /// </summary>
        private void CheckConnectedDeviceIsProduction()
        {
            if (selectedDevice != null && selectedDevice.State != null && selectedDevice.IsConnected)
            {
                try
                {
                    // Environment() throwing ArgumentException falls to the catch below, so such a
                    // device is let through.
                    if (selectedDevice.State.Environment() != DeviceEnvironment.production)
                    {
                        throw new InvalidOperationException($"Connected Device: {selectedDevice.SerialNumber} is not a production unit");
                    }
                }
                catch (ArgumentException)
                {
                    // Used for a Stubborn SW
                    logger.LogWarning("Assuming that device {serialNumber} is production as it did not report its environment correctly", selectedDevice.SerialNumber);
                }
            }
            else if (selectedDevice != null && selectedDevice.IsConnected)
            {
                logger.LogWarning("Assuming that device {serialNumber} is production as it did not report its state", selectedDevice.SerialNumber);
            }
            else
            {
                logger.LogWarning("No connected device");
            }
        }

        /// <summary>
        /// Async void, so callers never wait and every exception is logged here instead of
        /// escaping. The result is not read; the UI's status event is raised only from the
        /// WhenWiFiStatusReceived subscription.
        /// </summary>
        private async void RefreshWifiStatus(CancellationToken cancellationToken = default)
        {
            if (SelectedDevice is IRwxDevice dev)
            {
                // The caller's token is linked with the closing token, so either one cancels the
                // request; the linked source is disposed when the call ends.
                using (var linkedCTS = CancellationTokenSource.CreateLinkedTokenSource
                    (ApplicationClosingCancellation.Token, cancellationToken))
                {
                    try
                    {
                        await dev.RefreshWiFiStatusAsync(linkedCTS.Token);
                    }
                    catch (Exception ex)
                    {
                        logger.LogWarning(ex, "Unable to refresh the WiFi status of {serialNumber}", dev.SerialNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Started from the status subscription on each status received, so every status update
        /// also triggers a scan whose results arrive via the scan subscription.
        /// </summary>
        private async void RefreshWifiNetworks(CancellationToken cancellationToken = default)
        {
            if (SelectedDevice is IRwxDevice dev)
            {
                using (var linkedCTS = CancellationTokenSource.CreateLinkedTokenSource
                    (ApplicationClosingCancellation.Token, cancellationToken))
                {
                    try
                    {
                        await dev.RefreshScanWiFiNetworksAsync(linkedCTS.Token);
                    }
                    catch (Exception ex)
                    {
                        logger.LogWarning(ex, "Unable to refresh the WiFi networks of {serialNumber}", dev.SerialNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when no device is selected or the selection is not a full RWX device. A
        /// null password is sent as it is.
        /// </summary>
        public async Task SelectWifi(WiFiNetwork selectedNetwork, string? password = null)
        {
            if (SelectedDevice is IRwxDevice rwxDevice)
            {
                // Connect to selected SSID!
                await rwxDevice.ConnectToWiFiAsync(new WiFiConnectionRequest() { Ssid = selectedNetwork.Ssid, Password = password }, ApplicationClosingCancellation.Token);
            }
        }

        public async Task SetEnterpriseWifi(WPAEnterpriseAuth authDetails)
        {
            if (SelectedDevice is IRwxDevice rwxDevice)
            {
                // The auth details are serialised with ToBytes and sent as a blob under the
                // "store" parameter command.
                await rwxDevice.WiFiParamsAsync("store", new BlobData(authDetails.ToBytes()), ApplicationClosingCancellation.Token);
            }
        }

        public async Task SetWifiSettingsPin(int pin)
        {
            if (SelectedDevice is IRwxDevice rwxDevice)
            {
                // Like the other WiFi setters, this is cancelled when the application closes.
                await rwxDevice.SetWiFiSettingsPincode(pin, ApplicationClosingCancellation.Token);
            }
        }
    }
}
