/*
 * Connects a device layer's events to handlers that update the WPF controls, and sends user
 * actions (branch refresh, device registration, Wi-Fi network choice, image install, Wi-Fi
 * settings PIN) back to that layer or to the remote API client. Handlers raised by the device
 * layer can run on any thread, so they make their control changes through ExecuteOnUI. ExecuteOnUI
 * runs the change at once on the dispatcher thread and otherwise queues it at SystemIdle priority.
 * The static updateInProgress flag is set by UpdateStarted and cleared by UpdateCompleted, and it
 * keeps the install button off when a device is selected mid-update. Registration state is read
 * back from the API after every registration attempt, and the device layer is shut down when the
 * window closes.
 */
using RenraRa.AllaBex.Devices;
using RenraRa.AllaBex.Devices.Connectors.Usb;
using RenraRa.AllaBex.GulliverEndUserTools.Common;
using RenraRa.AllaBex.GulliverEndUserTools.DeviceSetupUtility.Dialogs;
using RenraRa.AllaBex.GulliverPlatformCommon.Dialogs.Windows;
using RenraRa.AllaBex.MyKeysProApiClient;
using RenraRa.AllaBex.RwxDevice;
using RenraRa.AllaBex.RwxDevice.Integration.Usb;
using RenraRa.AllaBex.RWxCommon.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using RenraRa.AllaBex.Common.WPF.UpdateHandler;

namespace RenraRa.AllaBex.GulliverEndUserTools.DeviceSetupUtility
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly IDeviceAppLayer deviceAppLayer;
        private readonly IMyKeysProApiClient myKeysProApiClient;
        private readonly ILogger<MainWindow> logger;
        private readonly IUpdateHandler updateHandler;

        /// <summary>
        /// Update flag, 1 while an update runs and 0 otherwise, written with Interlocked because
        /// update events may come from another thread. Being static, it is shared by every
        /// MainWindow instance. SelectDevice reads it, so a device selected during an update keeps
        /// its install button disabled.
        /// </summary>
        private static int updateInProgress = 0;

        public MainWindow(IDeviceAppLayer deviceAppLayer, IMyKeysProApiClient myKeysProApiClient, ILogger<MainWindow> logger, IUpdateHandler updateHandler)
        {
            InitializeComponent();

            var assm = Assembly.GetEntryAssembly();
            var ver = assm.GetName().Version;
            Title += $"RW5 / SmartAerial+ Registration Tool - V{ver.ToString(3)}";

            this.deviceAppLayer = deviceAppLayer;
            this.myKeysProApiClient = myKeysProApiClient;
            this.logger = logger;
            this.updateHandler = updateHandler;

            // Handlers are subscribed before ClearDevice so the device layer can reach the window
            // from here on. ClearDevice then puts every control in its "Not Connected" state; on
            // the constructor's UI thread it runs synchronously.
            ConfigureDeviceAppLayer();

            ClearDevice();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The update handler gets an identifier string and a brush that fades vertically, top
            // to bottom, from orange to light grey.
            updateHandler.HandleApplicationUpdate(this, "GulliverDeviceSetup", 
                new LinearGradientBrush(Color.FromRgb(248, 120, 0), Color.FromRgb(231, 231, 232), new Point(0.5, 0), new Point(0.5, 1)));
        }

        /// <summary>
        /// Each device layer callback maps to one handler below; the handlers all return completed
        /// tasks after queuing their UI work.
        /// </summary>
        private void ConfigureDeviceAppLayer()
        {
            deviceAppLayer.RaiseSelectDevice += SelectDevice;
            deviceAppLayer.RaiseClearDevice += ClearDevice;
            deviceAppLayer.RaiseUpdateWifiStatus += UpdateWifiStatus;
            deviceAppLayer.RaiseShowError += ShowError;
            deviceAppLayer.RaiseShowMessage += ShowMessage;
            deviceAppLayer.RaiseUpdateProgress += UpdateProgress;
            deviceAppLayer.RaiseUpdateStarted += UpdateStarted;
            deviceAppLayer.RaiseUpdateCompleted += UpdateCompleted;
            deviceAppLayer.RaiseShowWiFiScanResult += ShowWiFiScanResult;
            deviceAppLayer.RaiseShowWiFiSettingsPincode += ShowWiFiSettingsPincode;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is never cancelled here; the device layer is only told to shut down.
            deviceAppLayer.Shutdown();
        }

        /// <summary>
        /// A null scan is ignored. Otherwise the networks already in the dropdown are collected and
        /// compared in order with the scan using the default equality of WiFiNetwork. The list is
        /// rebuilt only when they differ, so a repeated identical scan does not reset the open
        /// dropdown.
        /// </summary>
        private Task ShowWiFiScanResult(RwxDevice.Model.WiFiScanResult? scan)
        {
            if (scan != null)
            {
                ExecuteOnUI(() =>
                {
                    List<RwxDevice.Model.WiFiNetwork> scannedNetworks = scan.Networks.ToList();
                    List<RwxDevice.Model.WiFiNetwork> shownNetworks = new List<RwxDevice.Model.WiFiNetwork>();


                    foreach (var item in ComboBoxWifi.Items)
                    {
                        // Items that are not ComboBoxItems, or whose content is not a WiFiNetwork,
                        // add null, which then fails the comparison and forces a rebuild.
                        shownNetworks.Add((item as ComboBoxItem)?.Content as RwxDevice.Model.WiFiNetwork);
                    }

                    if (!scannedNetworks.SequenceEqual(shownNetworks))
                    {
                        ComboBoxWifi.Items.Clear();

                        foreach (var network in scan.Networks)
                        {
                            // Known networks are green even if they need a certificate,
                            // certificate networks that are not known are blue, and all others are
                            // white.
                            SolidColorBrush brush = Brushes.White;
                            if (network.IsKnown)
                            {
                                brush = Brushes.LightGreen;
                            }
                            else if (network.RequiresCertificate())
                            {
                                brush = Brushes.DeepSkyBlue;
                            }
                            ComboBoxWifi.Items.Add(new ComboBoxItem() { Content = network, Background = brush });
                        }
                    }

                });
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Both 0 and null show an empty box: null passes the != 0 test, and ToString on an empty
        /// nullable gives "". A value such as 123456 shows as "123456".
        /// </summary>
        private Task ShowWiFiSettingsPincode(int? wifiSettingsPin)
        {
            string pinString = "";
            if ( wifiSettingsPin != 0)
            {
                pinString = wifiSettingsPin.ToString();
            }
            ExecuteOnUI(() =>
            {
                TextBoxWiFiSettingsPin.Text = pinString;
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Marks the device as connected and sets which controls are usable. The product image
        /// follows the hardware type decoded from the serial number. Wi-Fi and PIN controls need an
        /// IRwxDevice. Registering is allowed only when not registered, and installing only when
        /// registered and no update is running.
        /// </summary>
        private Task SelectDevice(IBaseRwxDevice device, bool registered)
        {
            ExecuteOnUI(() =>
            {
                LabelDeviceSerialNumber.Content = device.SerialNumber;
                ButtonCopyDeviceSerialNumber.IsEnabled = true;
                ImageRW5.Visibility = device.SerialNumber.RWxHardwareType() == RwxDevice.Model.HardwareType.RW5 ? Visibility.Visible : Visibility.Collapsed;
                ImageSAPlus.Visibility = device.SerialNumber.RWxHardwareType() == RwxDevice.Model.HardwareType.SmartAerialPlus ? Visibility.Visible : Visibility.Collapsed;
                LabelRegistrationStatus.Content = registered ? "Registered" : "Not Registered";
                ButtonRegisterConnectedDevice.IsEnabled = !registered;
                ComboBoxWifi.IsEnabled = device is RwxDevice.IRwxDevice;
                ButtonInstallLatestImage.IsEnabled = registered && (updateInProgress == 0);
                TextBoxWiFiSettingsPin.IsEnabled = device is RwxDevice.IRwxDevice;
                ButtonSaveWiFiPin.IsEnabled = device is RwxDevice.IRwxDevice;
                ButtonClearWiFiPin.IsEnabled = device is RwxDevice.IRwxDevice;
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Resets labels and disables every device action. Items already in the Wi-Fi dropdown and
        /// the progress bar are left as they are.
        /// </summary>
        private Task ClearDevice()
        {
            ExecuteOnUI(() =>
            {
                ButtonCopyDeviceSerialNumber.IsEnabled = false;
                LabelDeviceSerialNumber.Content = "Not Connected";
                LabelWiFiNetwork.Content = "Not Connected";
                LabelConnectionStatus.Content = "Not Connected";
                LabelRegistrationStatus.Content = "Not Connected";
                ImageRW5.Visibility = Visibility.Collapsed;
                ImageSAPlus.Visibility = Visibility.Collapsed;
                ButtonRegisterConnectedDevice.IsEnabled = false;
                ComboBoxWifi.IsEnabled = false;
                ButtonInstallLatestImage.IsEnabled = false;
                TextBoxWiFiSettingsPin.IsEnabled = false;
                ButtonSaveWiFiPin.IsEnabled = false;
                ButtonClearWiFiPin.IsEnabled = false;
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// With no current Application the action is dropped. On the dispatcher thread it runs at
        /// once, before this method returns. From another thread it is queued at SystemIdle
        /// priority and this method returns without waiting, so callers cannot rely on the change
        /// having happened. Every call in this file uses the default timeout of 0.
        /// </summary>
        public void ExecuteOnUI(Action action, int timeout = 0)
        {
            var app = Application.Current;
            if (app != null)
            {
                if (!app.Dispatcher.CheckAccess())
                {
                    if (timeout > 0)
                    {
                        using (var cs = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeout)))
                        {
                            app.Dispatcher.InvokeAsync(action, System.Windows.Threading.DispatcherPriority.SystemIdle, cs.Token);
                        }
                    }
                    else
                    {
                        app.Dispatcher.InvokeAsync(action, System.Windows.Threading.DispatcherPriority.SystemIdle);
                    }
                }
                else
                {
                    action();
                }
            }
        }

        /// <summary>
        /// Any failure from the API call or the list update ends in a logged error and an error
        /// message box instead of escaping the async void handler.
        /// </summary>
        private async void ButtonRefreshBranches_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await RefreshBranches();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Exception Refreshing Branches");
                MessageBox.Show(this, "Exception when refreshing branches.\r\nMessage: " + ex.Message, "Exception Refreshing Branches", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        private async Task RefreshBranches()
        {
            var branches = await myKeysProApiClient.GetBranchBasicInfoAsync();

            // Branches are sorted by name, and the first one is preselected after the list is
            // refilled.
            branches = branches.OrderBy(x => x.Name).ToList();

            ExecuteOnUI(() =>
            {
                ComboBoxBranches.Items.Clear();
                foreach (var branch in branches)
                {
                    ComboBoxBranches.Items.Add(branch);
                }
                ComboBoxBranches.SelectedIndex = 0;
            });
        }

        private async void ButtonRegisterConnectedDevice_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button is disabled first so a second click cannot start a parallel
                // registration. UpdateRegistrationStatus turns it back on from the service's
                // answer.
                ExecuteOnUI(() => { ButtonRegisterConnectedDevice.IsEnabled = false; });
                var selectedBranch = ComboBoxBranches.SelectedItem as MyKeysProApiClient.Models.CustomerService.BranchBasicInfo;
                if (selectedBranch == null)
                {
                    // The ArgumentExceptions here land in the general catch below, which shows
                    // their message and refreshes the status.
                    throw new ArgumentException("No valid branch selected.");
                }

                if (deviceAppLayer.SelectedDevice == null)
                {
                    throw new ArgumentException("No device selected");
                }

                logger.LogInformation("Trying to register {serialNumber} to {branchId} - {branchName}", deviceAppLayer.SelectedDevice.SerialNumber, selectedBranch.Id, selectedBranch.Name);

                // The product type id comes from the device's reported hardware info, while the
                // branch id comes from the selected list entry.
                await myKeysProApiClient.RegisterBranchDeviceAsync(new MyKeysProApiClient.Models.CustomerService.DeviceReg
                {
                    BranchId = selectedBranch.Id,
                    SerialNo  = deviceAppLayer.SelectedDevice.SerialNumber,
                    ProductTypeId = deviceAppLayer.SelectedDevice.State.HardwareInfo.Hardware.ProductTypeId()
                });

                // Status is re-read from the service before the success box, so labels and buttons
                // match the server and not just the local request.
                await UpdateRegistrationStatus();

                logger.LogInformation("Successfully Registered {serialNumber} to {branchId} - {branchName}", deviceAppLayer.SelectedDevice.SerialNumber, selectedBranch.Id, selectedBranch.Name);
                MessageBox.Show(this, "Device " + deviceAppLayer.SelectedDevice.SerialNumber + " registered to " + selectedBranch.Name, "Registration Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (ServiceModel.ServiceClient.Api.ApiException ex) when (ex.StatusCode == HttpStatusCode.BadRequest)
            {
                logger.LogWarning(ex, "BadRequest Error Registering Device: {serialNumber}", deviceAppLayer.SelectedDevice?.SerialNumber);
                MessageBox.Show(this, "Unable to register device.\r\nReason: " + ex.Message, "Error Registering Device", MessageBoxButton.OK, MessageBoxImage.Warning);
                await UpdateRegistrationStatus();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Exception Registering Device: {serialNumber}", deviceAppLayer.SelectedDevice?.SerialNumber);
                MessageBox.Show(this, "Exception when registering device.\r\nMessage: " + ex.Message, "Exception Registering Device", MessageBoxButton.OK, MessageBoxImage.Error);
                await UpdateRegistrationStatus();
            }
        }

        /// <summary>
        /// Asks the service by device Id (not serial number) and applies the answer to the status
        /// label and the register and install buttons. With no device, or if the query throws, the
        /// method logs as needed and returns, leaving the controls unchanged.
        /// </summary>
        private async Task UpdateRegistrationStatus()
        {
            if (deviceAppLayer.SelectedDevice == null)
            {
                return;
            }

            bool isRegistered;
            try
            {
                isRegistered = await myKeysProApiClient.IsDeviceRegisteredAsync(deviceAppLayer.SelectedDevice.Id);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Exception Checking Registration of Device: {serialNumber}", deviceAppLayer.SelectedDevice?.SerialNumber);
                return;
            }
            ExecuteOnUI(() =>
            {
                LabelRegistrationStatus.Content = isRegistered ? "Registered" : "Not Registered";
                ButtonInstallLatestImage.IsEnabled = isRegistered;
                ButtonRegisterConnectedDevice.IsEnabled = !isRegistered;
            });
        }

        /// <summary>
        /// Only an IRwxDevice can take Wi-Fi settings; for other devices a choice is ignored.
        /// </summary>
        private void ComboBoxWifi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (deviceAppLayer.SelectedDevice is RwxDevice.IRwxDevice)
            {
                var comboBox = (ComboBox)sender;

                if (comboBox.SelectedItem == null)
                {
                    return;
                }

                var selectedNetwork = (RwxDevice.Model.WiFiNetwork)((ComboBoxItem)comboBox.SelectedItem).Content;

                logger.LogInformation("Trying to connect device {serialNumber} to {wifiNetwork}", deviceAppLayer.SelectedDevice.SerialNumber, selectedNetwork.Ssid);

                // Clearing the selection lets the same network be picked again later. It raises
                // SelectionChanged once more, and that call stops at the null check above.
                comboBox.SelectedItem = null;

                // "open" is matched in any case, but "passphrase" and "enterprise" only in lower
                // case. A known network connects with stored credentials whatever its
                // authentication. An unknown network with "Passphrase" therefore falls through to
                // the unsupported message.
                if (selectedNetwork.Authentication.Equals("open", StringComparison.InvariantCultureIgnoreCase) || selectedNetwork.IsKnown)
                {
                    deviceAppLayer.SelectWifi(selectedNetwork);
                }
                else if ((selectedNetwork.Authentication == "passphrase") && (!selectedNetwork.IsKnown))
                {
                    PromptWifiPassword(selectedNetwork);
                }
                else if ((selectedNetwork.Authentication == "enterprise") && (!selectedNetwork.IsKnown))
                {
                    PromptEnterpriseWifi(selectedNetwork);
                }
                else
                {
                    MessageBox.Show(this, "Unable to connect. Authentication " + selectedNetwork.Authentication + " is not supported.", "Connection Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Shows a modal dialog for enterprise details and sends them only when the dialog returns
        /// true. Cancelling is just logged and nothing goes to the device.
        /// </summary>
        private void PromptEnterpriseWifi(RwxDevice.Model.WiFiNetwork selectedNetwork)
        {
            ExecuteOnUI(() =>
            {
                var dialog = new WindowEnterpriseWiFi(selectedNetwork);
                dialog.Owner = this;
                if (dialog.ShowDialog() == true)
                {
                    logger.LogInformation("Information provided, sending to device");
                    deviceAppLayer.SetEnterpriseWifi(dialog.AuthDetails);
                    return;
                }
                else
                {
                    logger.LogWarning("No information provided, cancelling");
                    return;
                }
            }); ;
        }

        /// <summary>
        /// Shows a modal password dialog for the SSID and connects only when the dialog returns
        /// true, passing the entered password along with the network.
        /// </summary>
        private void PromptWifiPassword(RwxDevice.Model.WiFiNetwork selectedNetwork)
        {
            ExecuteOnUI(() =>
            {
                var dialog = new WindowEnterWiFiPassword(selectedNetwork.Ssid);
                dialog.Owner = this;
                if (dialog.ShowDialog() == true)
                {
                    logger.LogInformation("Password provided, connecting to network");
                    deviceAppLayer.SelectWifi(selectedNetwork, dialog.Password);
                    return;
                }
                else
                {
                    logger.LogWarning("No password provided, cancelling connection");
                    return;
                }
            });
        }

        /// <summary>
        /// The state enum name is shown as text. With no profile, the network label keeps whatever
        /// SSID it showed last.
        /// </summary>
        private Task UpdateWifiStatus(RwxDevice.Model.WiFiStatus status)
        {
            ExecuteOnUI(() =>
            {
                LabelConnectionStatus.Content = status.State.ToString();
                if (status.Profile != null)
                {
                    LabelWiFiNetwork.Content = status.Profile.Ssid;
                }
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// A negative value switches the bar to indeterminate and keeps its old Value. For example
        /// -1 gives a moving bar, while 42 sets the bar to 42. An empty message keeps the previous
        /// text.
        /// </summary>
        private Task UpdateProgress(double value, string message)
        {
            ExecuteOnUI(() =>
            {
                this.ProgressBarUpdateProgress.IsIndeterminate = value < 0;
                if (value >= 0)
                {
                    this.ProgressBarUpdateProgress.Value = value;
                }
                if (!string.IsNullOrEmpty(message))
                {
                    this.TextBlockUpdateProgressMessage.Text = message;
                }
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Disables install and raises the flag so a later SelectDevice keeps install disabled.
        /// </summary>
        private Task UpdateStarted()
        {
            ExecuteOnUI(() => { this.ButtonInstallLatestImage.IsEnabled = false; });
            Interlocked.Exchange(ref updateInProgress, 1);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only clears the flag. The install button comes back with the next SelectDevice or
        /// registration check.
        /// </summary>
        private Task UpdateCompleted()
        {
            Interlocked.Exchange(ref updateInProgress, 0);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The box is queued on the UI thread, and the returned task completes without waiting for
        /// the user to close it.
        /// </summary>
        private Task ShowError(string title, string message)
        {
            ExecuteOnUI(() =>
            {
                MessageBox.Show(this, message, title, MessageBoxButton.OK, MessageBoxImage.Error);
            });
            return Task.CompletedTask;
        }

        private Task ShowMessage(string title, string message)
        {
            ExecuteOnUI(() =>
            {
                MessageBox.Show(this, message, title, MessageBoxButton.OK, MessageBoxImage.Information);
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Copies nothing when no device is selected.
        /// </summary>
        private void ButtonCopyDeviceSerialNumber_Click(object sender, RoutedEventArgs e)
        {
            if (deviceAppLayer.SelectedDevice != null)
            {
                Clipboard.SetText(deviceAppLayer.SelectedDevice.SerialNumber);
            }
        }

        /// <summary>
        /// The update itself, with its progress and start and end events, runs in the device layer.
        /// </summary>
        private async void ButtonInstallLatestImage_Click(object sender, RoutedEventArgs e)
        {
            await deviceAppLayer.UpdateConnectedDevice();
        }

        /// <summary>
        /// Typed input with any character other than 0-9 is marked handled and never reaches the
        /// box.
        /// </summary>
        private void TextBoxSettingsPin_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// "000000" parses to 0, which SaveWiFiPinToDevice sends and reports as "Cleared".
        /// </summary>
        private async void ButtonClearWiFiPin_Click(object sender, RoutedEventArgs e)
        {
            ExecuteOnUI(() =>
            {
                TextBoxWiFiSettingsPin.Text = "000000";
            });
            await SaveWiFiPinToDevice();

        }

        private async void ButtonSaveWiFiPin_Click(object sender, RoutedEventArgs e)
        {
            await SaveWiFiPinToDevice();
        }
        /// <summary>
        /// Reads the box, treats null or empty as "000000", and accepts only exactly six digits.
        /// "12345" is rejected, while "012345" passes and is sent as the integer 12345. A later
        /// ShowWiFiSettingsPincode call would then show it as "12345".
        /// </summary>
        private async Task SaveWiFiPinToDevice()
        {
            String _wiFiSettingsPin = TextBoxWiFiSettingsPin.Text ?? "000000";
            if (String.IsNullOrEmpty(_wiFiSettingsPin))
                _wiFiSettingsPin = "000000";

            var regex = new Regex("[^0-9]+");
            if (regex.IsMatch(_wiFiSettingsPin) || _wiFiSettingsPin.Length != 6)
            {
                await ShowError("WiFi Settings PIN Invalid", "Requested WiFi Settings PIN is not valid, must be numbers only and 6 digits");
                return;
            }

            // Six checked digits are at most 999999, so the parse cannot overflow or fail.
            var newPin = int.Parse(_wiFiSettingsPin);
            try
            {
                await deviceAppLayer.SetWifiSettingsPin(newPin);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Exception Saving WiFi Settings PIN");
                await ShowError("WiFi Settings PIN Not Saved", ex.Message);
                return;
            }
            // A PIN of 0 is reported as cleared and any other value as saved, using the same text
            // for both title and body.
            await ShowMessage("WiFi Settings Pin " + (newPin == 0 ? "Cleared" : "Saved"), "WiFi Settings Pin " + (newPin == 0 ? "Cleared" : "Saved"));
        }
        
    }
}
