namespace RenraRa.AllaBex.RwxDevice
{
    using System.Linq;
    using Model;
    using Devices;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Model.Session.Messages;
    using RwxUI.Model;
    using Model.AFE;
    using Devices.Products;
    using Model.Snoop;
    using Model.Wifi;
    using Model.UI;

    /// <summary>
    /// Method extension of <see cref="IDevice"/> to expose SDK <see cref="RwxOperation"/> extension methods to the implemented <see cref="CoreDevice"/> instance
    /// </summary>
    public sealed class CoreDevice : BaseDevice, IRwxDevice
    {
        public string ConnectionType { get; private set; }

        // As of 6.2 firmware, there's a race condition between DeviceInfo and other commands.
        // We will use a manual reset signal to defer device state published in IsConnected to
        // respect the DeviceInfo packet sent before other commands
        readonly ManualResetEventSlim stateSignal = new ManualResetEventSlim();

        public DeviceStatus State { get; set; }

        public override Guid Id => State?.HardwareInfo.DeviceId ?? Guid.Empty;

        public override string SerialNumber => State?.HardwareInfo.SerialNumber ?? string.Empty;

        public override string ToString()
        {
            return SerialNumber;
        }

        public bool IsConnecting => false;

        /// <summary>
        /// Creates an instance of the <see cref="CoreDevice"/>
        /// </summary>
        /// <param name="context">Device execution context</param>
        public CoreDevice(DeviceContext context) : base(context)
        {
            // Capture device information and state changes
            if (ConnectionProperties.TryGetValue("Channel", out var value))
            {
                ConnectionType = value;
            }
            else 
            { 
                ConnectionType = "Unknown";
            }

            WhenBatteryStatusReceived(OnBatteryStatusReceived).DisposeWith(this);
            WhenWiFiStatusReceived(OnWiFiStatusReceived).DisposeWith(this);
            WhenDeviceInfoReceived(SetStateAsync).DisposeWith(this);

            // All outbound messages include declaration of the serial number
            Intercept(message => message.Properties["SerialNo"] = SerialNumber);
        }

        /// <summary>
        /// Device state is published in <c>IsConnected</c> property. This event is triggered
        /// upon successful connection.
        /// </summary>
        protected override void OnConnected()
        {
            // Since 5.3.x, the most recent version of DeviceInfo packet is sent upon connection
            // and not in response to query as was done previously. To ensure that we have up-to-date
            // device information, we emit a passive query command before declaring the connected
            // state for the device.

            stateSignal.Reset();

            GetStatusAsync()
                // a failed query brings no state to wait for
                .ContinueWith(t => { if (t.IsCompletedSuccessfully) stateSignal.Wait(); })
                // Ensure that the state has arrived before invoking the base class event.
                .ContinueWith(t => base.OnConnected());
        }

        Task OnBatteryStatusReceived(BatteryStatus batteryStatus)
        {
            if (State != null)
            {
                State.BatteryStatus = batteryStatus;
            }

            return Task.CompletedTask;
        }

        Task OnWiFiStatusReceived(WiFiStatus wifiStatus)
        {
            if (State != null)
            {
                State.Wifi = wifiStatus.Profile;
            }

            return Task.CompletedTask;
        }

        internal Task SetStateAsync(DeviceStatus deviceInfo)
        {
            State = deviceInfo;
            stateSignal.Set();

            return Task.CompletedTask;
        }

        protected override string GetErrorDescription(int errorCode)
        {
            return Enum.IsDefined(typeof(DeviceError), errorCode) ? $"{(DeviceError)errorCode} ({errorCode})" : base.GetErrorDescription(errorCode);
        }

        /// <summary>
        /// Executes the AFE command batch
        /// </summary>
        /// <param name="commands">the batch to execute</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the batch.</param>
        /// <returns>The AFE data replies of the batch</returns>
        public async Task<IEnumerable<AfeDataReply>> ExecuteAfeAsync(IEnumerable<IAfeCommand> commands, CancellationToken cancellationToken = default)
        {
            var messages = commands.Select(m => new DeviceMessage(m.ClassName, m)).ToArray();

            return (await ExecuteBatchAsync(messages, cancellationToken)).Where(m => m.Payload != null).Select(m => m.Payload).OfType<AfeDataReply>().ToList();
        }

        /// <summary>
        /// Instructs the device to return a simple reply
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the query process.</param>
        /// <remarks>This method is used to test connection and validate the device responsiveness</remarks>
        public Task Ping(CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<object>(RwxOperation.DevicePing, cancellationToken);
        }

        /// <summary>
        /// Queries the device state
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the query process.</param>
        /// <returns>Device status information</returns>
        /// <remarks>
        /// This method does not accept a parameter and returns device status. It is not to be confused with <c>IsConnected</c> device
        /// property which returns a live status of the device and is update through <see cref="DeviceInfo"/> <see cref="DeviceMessage"/> message
        /// when the device feels an appropriate moment to do so.
        /// </remarks>
        public Task<DeviceStatus> GetStatusAsync(CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<DeviceStatus>(RwxOperation.DeviceStatus, cancellationToken);
        }

        /// <inheritdoc/>
        public override async Task<Guid?> IdentifyAsync(CancellationToken cancellationToken = default)
        {
            var status = await GetStatusAsync(cancellationToken);

            return status?.HardwareInfo.Hardware switch
            {
                HardwareType.RW5 => KnownProducts.RW5,
                HardwareType.SmartAerialPlus => KnownProducts.SmartAerialPlus,

                _ => default
            };
        }
        /// <summary>
        /// Instructs the device to power off
        /// </summary>
        public Task PowerOffAsync(CancellationToken cancellationToken = default) => SendAsync(new DeviceMessage(RwxOperation.Power, new PowerArgument(PowerCode.Off)), cancellationToken);

        /// <summary>
        /// Instructs the device to restart
        /// </summary>
        public Task RebootAsync(CancellationToken cancellationToken = default) => SendAsync(new DeviceMessage(RwxOperation.Power, new PowerArgument(PowerCode.Reboot)), cancellationToken);

        /// <summary>
        /// Instructs the device to restart and go into firmware update
        /// </summary>
        public Task RebootRomDFUAsync(CancellationToken cancellationToken = default) => SendAsync(new DeviceMessage(RwxOperation.Power, new PowerArgument(PowerCode.FotaStartBoot)), cancellationToken);

        /// <summary>
        /// Instructs the device to restart and go into firmware update
        /// </summary>
        public Task RebootExtendedDFUAsync(CancellationToken cancellationToken = default) => SendAsync(new DeviceMessage(RwxOperation.Power, new PowerArgument(PowerCode.FotaStartExtended)), cancellationToken);


        /// <summary>
        /// Queries the status of device battery
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the query process.</param>
        /// <returns>Device battery status</returns>
        /// <remarks>
        /// This method does not accept a parameter and returns device battery status.
        /// </remarks>
        public Task<BatteryStatus> GetBatteryStatusAsync(CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<BatteryStatus>(RwxOperation.BatteryStatus, cancellationToken);
        }


        /// <summary>
        /// Gets the task list
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the query process.</param>
        /// <returns>Task list of the device</returns>
        /// <remarks>
        /// This method does not accept a parameter and returns the task list.
        /// It uses the TaskList model.
        /// </remarks>
        public Task<TaskList> GetTaskListAsync(CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<TaskList>(RwxOperation.DiagnosticTasks, cancellationToken);
        }

        public Task<TaskInfo> GetTaskStatusAsync(string taskName, CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<TaskInfo>(RwxOperation.TaskStatus, new TaskInfo(taskName), cancellationToken);
        }

        public Task<TaskInfo> StopTaskAsync(string taskName, CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<TaskInfo>(RwxOperation.TaskStop, new TaskInfo(taskName), cancellationToken);
        }

        public Task<TaskInfo> StartTaskAsync(string taskName, int function, CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<TaskInfo>(RwxOperation.TaskStart, new TaskStartInfo(taskName, function), cancellationToken);
        }

        /// <summary>
        /// Stops a diagnostic task
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the process.</param>
        public Task ExecuteStop(CancellationToken cancellationToken = default)
        {
            return SendAsync(new DeviceMessage(RwxOperation.Stop), cancellationToken);
        }

        #region PowerManager

        public Task<PowerManagerStatus> GetPowerManagerStatusAsync(CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<PowerManagerStatus>(RwxOperation.PowerManager, cancellationToken);
        }

        public Task<PowerManagerStatus> WhenPowerManagerStatusAsync(CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<PowerManagerStatus>(RwxOperation.PowerManager, cancellationToken);
        }

        #endregion

        #region UI

        /// <summary>
        /// Fetch the current view state.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the query process.</param>
        public Task<RwxView> GetViewAsync(CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<RwxView>(RwxOperation.UIView, cancellationToken);
        }

        /// <summary>
        /// Force view state to be the one specified by the <see cref="RwxView"/> parameter.
        /// </summary>
        /// <param name="view">The view to activate.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the process.</param>
        public async Task SetViewAsync(RwxView view, CancellationToken cancellationToken = default)
        {
            DeviceMessage m = new(RwxOperation.UISetView, view);
            await this.ExecuteAsync(m, cancellationToken);
        }

        public async Task PopViewAsync(string current, CancellationToken cancellationToken = default)
        {
            var p = new { current };
            DeviceMessage m = new(RwxOperation.UIPopView, p);
            await this.ExecuteAsync(m, cancellationToken);
        }

        public async Task PushViewAsync(string current, string next, CancellationToken cancellationToken = default)
        {
            var p = new { current, next };
            DeviceMessage m = new(RwxOperation.UIPushView, p);
            await this.ExecuteAsync(m, cancellationToken);
        }

        /// <summary>
        /// Get the entire layout list into an <see cref="LayoutName[]"/> parameter
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the query process.</param>
        /// <returns>Layout list</returns>
        public async Task<LayoutName[]> GetLayoutListAsync(CancellationToken cancellationToken = default)
        {
            DeviceMessage m = new(RwxOperation.UILayoutList);
            return await this.ExecuteAsync<LayoutName[]>(m, cancellationToken);
        }

        /// <summary>
        /// Get the entire hierarchy list into an <see cref="HierarchyEntry[]"/> parameter
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the query process.</param>
        /// <returns>Hierarchy list</returns>
        public async Task<HierarchyEntry[]> GetObjectListAsync(CancellationToken cancellationToken = default)
        {
            DeviceMessage m = new(RwxOperation.UIObjectList);
            return await this.ExecuteAsync<HierarchyEntry[]>(m, cancellationToken);
        }

        /// <summary>
        /// Get the supported languages list into an <see cref="LanguageDescription[]"/> parameter
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the query process.</param>
        /// <returns>Supported languages list</returns>
        public async Task<LanguageDescription[]> GetSupportedLanguages(CancellationToken cancellationToken = default)
        {
            DeviceMessage m = new(RwxOperation.UISupportedLanguages);
            return await this.ExecuteAsync<LanguageDescription[]>(m, cancellationToken);
        }

        /// <summary>
        /// Dispatch an <see cref="RwxEvent"/> into the current <see cref="RwxView"/>.
        /// </summary>
        /// <param name="event">An <see cref="RwxEvent"/> object containing at least a name and whatever payload parameters.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the process.</param>
        /// <remarks>
        ///  This is sent when receiving "Buildin" events, such as 'button', to notify targeted UI controls.
        ///  These controls will react accordingly after being notified by firing events of their own.
        /// </remarks>
        public Task DispatchEventAsync(RwxEvent @event, CancellationToken cancellationToken = default)
        {
            DeviceMessage m = new(RwxOperation.UIEvent, @event);
            return this.SendAsync(m, cancellationToken);
        }

        #endregion

        #region WiFi

        public Task EnableWiFiAsync(CancellationToken cancellationToken = default)
        {
            return SendAsync(new DeviceMessage(RwxOperation.WiFiEnable), cancellationToken);
       }

        public Task DisableWiFiAsync(CancellationToken cancellationToken = default)
        {
            return SendAsync(new DeviceMessage(RwxOperation.WiFiDisable), cancellationToken);
        }

        public Task<WiFiScanResult> ScanWiFiNetworksAsync(CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<WiFiScanResult>(RwxOperation.WiFiScan, cancellationToken);
        }

        public Task RefreshScanWiFiNetworksAsync(CancellationToken cancellationToken = default)
        {
            return SendAsync(new DeviceMessage(RwxOperation.WiFiScan), cancellationToken);
        }

        public Task RefreshWifiStorageAsync(CancellationToken cancellationToken = default)
        {
            return SendAsync(new DeviceMessage(RwxOperation.WiFiStorage), cancellationToken);
        }

        public Task RefreshDiagTasksAsync(CancellationToken cancellationToken = default)
        {
            return SendAsync(new DeviceMessage(RwxOperation.DiagnosticTasks), cancellationToken);
        }

        public Task StopWiFiScanAsync(CancellationToken cancellationToken = default)
        {
            return SendAsync(new DeviceMessage(RwxOperation.WiFiStopScan), cancellationToken);
        }

        public Task<WiFiStatus> GetWiFiStatusAsync(CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<WiFiStatus>(RwxOperation.WiFiStatus, cancellationToken);
        }

        public Task RefreshWiFiStatusAsync(CancellationToken cancellationToken = default)
        {
            return SendAsync(new DeviceMessage(RwxOperation.WiFiStatus), cancellationToken);
        }

        public Task<WiFiNetwork> GetWiFiProfileAsync(CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<WiFiNetwork>(RwxOperation.WiFiProfile, cancellationToken);
        }

        public Task ConnectToWiFiAsync(WiFiConnectionRequest connectionInfo, CancellationToken cancellationToken = default)
        {
           DeviceMessage<WiFiConnectionRequest> m = new (RwxOperation.WiFiConnect, connectionInfo);

            return SendAsync(m, cancellationToken);
        }

        /// <summary>
        /// Forget a WiFi network on the DUT
        /// </summary>
        /// <param name="req">Request details (network name or all)</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the process.</param>
        public Task ForgetWiFiNetworkAsync(WifiForgetRequest req, CancellationToken cancellationToken = default)
        {
            DeviceMessage<WifiForgetRequest> m = new(RwxOperation.WiFiForget, req);
            return SendAsync(m, cancellationToken);
        }

        public Task DisconnectWiFiAsync(CancellationToken cancellationToken = default)
        {
            return SendAsync(new DeviceMessage(RwxOperation.WiFiDisconnect), cancellationToken);
        }

        /// <summary>
        /// Extracts, imports or resets the WiFi parameters of the device
        /// </summary>
        /// <param name="operation">extract, import or reset</param>
        /// <param name="blob">parameter file structure. can be null for reset operation</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the process.</param>
        /// <exception cref="InvalidOperationException">The device replied to a partial chunked transfer</exception>
        public async Task<BlobData> WiFiParamsAsync(string operation, BlobData blob, CancellationToken cancellationToken = default)
        {
            int blockSize = 4096;
            byte[] data = blob?.Blob;

            int blocks = ((data?.Length ?? 0) + (blockSize - 1)) / blockSize;

            if (blocks > 1)
            {
                byte[] block = new byte[blockSize];
                Array.Copy(data, 0, block, 0, blockSize);

                // Reset to zero
                var rep = await ExecuteAsync<BlobData>(RwxOperation.WiFiParams, new { op = "reset", data = block, blocks }, cancellationToken);
                if (rep?.Blob != null) throw new InvalidOperationException("device provided reply to a partial chunked transfer");

                for (int i = 1; i < blocks; i++)
                {
                    int cnt = blockSize;
                    if (i == blocks - 1)
                    {
                        cnt = data.Length - i * blockSize;
                        block = new byte[cnt];
                        Array.Copy(data, i * blockSize, block, 0, cnt);
                    }
                    else
                    {
                        Array.Copy(data, i * blockSize, block, 0, cnt);
                    }

                    rep = await ExecuteAsync<BlobData>(RwxOperation.WiFiParams, new { op = operation, data = block, blocks, pos = i }, cancellationToken);
                    if (i < blocks - 1 && rep?.Blob != null) throw new InvalidOperationException("device provided reply to a partial chunked transfer");
                }

                return rep;
            }

            return await ExecuteAsync<BlobData>(RwxOperation.WiFiParams, new { op = operation, data }, cancellationToken);
        }
        #endregion

        #region Event Tracking

        public IDisposable WhenDeviceInfoReceived(Func<DeviceStatus, Task> handler)
        {
            return Subscribe(RwxOperation.DeviceStatus, handler);
        }

        public IDisposable WhenBatteryStatusReceived(Func<BatteryStatus, Task> handler)
        {
            return Subscribe(RwxOperation.BatteryStatus, handler);
        }

        /// <summary>
        /// Registers a handler for diagnostic report 
        /// </summary>
        /// <param name="handler">
        ///  Upon diagnostic report available a handler is invoked with  <see cref="DiagnosticReport"/> parameter 
        ///  containing detailed diagnostic information.
        ///  </param>
        public IDisposable WhenDiagnosticReportReceived(Func<DiagnosticReport, Task> handler) => Subscribe(RwxOperation.DiagReport, handler);

        /// <summary>
        /// Registers a handler for task status 
        /// </summary>
        /// <param name="handler">
        /// Upon task status available a handler is invoked with  <see cref="TaskInfo"/> parameter 
        /// </param>
        public IDisposable WhenTaskStatusReceived(Func<TaskInfo, Task> handler)
        {
            return Subscribe(RwxOperation.TaskStatus, handler);
        }

        /// <summary>
        /// Registers a handler for task list
        /// </summary>
        /// <param name="handler">
        /// Receive task list from device. The list is received when the tasklist changes or 
        /// after the device has boot.
        /// </param>
        public IDisposable WhenDiagTasksReceived(Func<TaskList, Task> handler) => Subscribe(RwxOperation.DiagnosticTasks, handler);

        #region UI

        public IDisposable WhenViewReceived(Func<RwxView, Task> handler)
        {
            return Subscribe<RwxView>(RwxOperation.UIView, view =>
            {
                // Making sure that all buttons contain non-zero ID
                view.EnsureButtonIds();

                return handler(view);
            });
        }

        public IDisposable WhenEventReceived(string name, Func<RwxEvent, Task> handler)
        {
            return Subscribe<RwxEvent>(RwxOperation.UIEvent, handler, e => e?.Name == name);
        }

        public IDisposable WhenEventReceived<T>(string name, Func<RwxEvent<T>, Task> handler)
        {
            return WhenEventReceived(name, e => handler(new RwxEvent<T>(e)));
        }


        #endregion

        #region WiFi

        public IDisposable WhenWiFiStatusReceived(Func<WiFiStatus, Task> handler)
        {
            return Subscribe(RwxOperation.WiFiStatus, handler);
        }

        public IDisposable WhenWiFiScanResultReceived(Func<WiFiScanResult, Task> handler)
        {
            return Subscribe(RwxOperation.WiFiScan, handler);
        }

        public IDisposable WhenWiFiStorageReceived(Func<IEnumerable<WiFiNetwork>, Task> handler)
        {
            return Subscribe(RwxOperation.WiFiStorage, handler);
        }
        #endregion

        #region PowerManager

        public IDisposable WhenPowerManagerStatusReceived(Func<PowerManagerStatus, Task> handler) => Subscribe(RwxOperation.PowerManager, handler);

        #endregion
        #endregion

        #region Built-In Message Extensions

        public Task SendSessionReplyAsync(SessionReply sessionReply, CancellationToken cancellationToken = default)
        {
            DeviceMessage<SessionReply> m = new(RwxOperation.SessionReply, sessionReply);

            return SendAsync(m, cancellationToken);
        }


        public Task SendSessionErrorAsync(SessionError sessionError, CancellationToken cancellationToken = default)
        {
            DeviceMessage<SessionError> m = new(RwxOperation.SessionError, sessionError);

            return SendAsync(m, cancellationToken);
        }

        public Task SendSessionCloseAsync(SessionClose sessionClose, CancellationToken cancellationToken = default)
        {
            DeviceMessage<SessionClose> m = new(RwxOperation.SessionClose, sessionClose);

            return SendAsync(m, cancellationToken);
        }

        public Task SendSubscriptionRequestAsync(Subscription sub, CancellationToken cancellationToken = default)
        {
            DeviceMessage<Subscription> m = new(RwxOperation.Subscription, sub);

            return ExecuteAsync<Subscription>(m, cancellationToken);
        }

        public Task<SubscriptionArray> QuerySubscriptionsAsync(CancellationToken cancellationToken = default)
        {
            DeviceMessage m = new(RwxOperation.GetSubscriptions);

            return ExecuteAsync<SubscriptionArray>(m, cancellationToken);
        }



        #endregion

        #region Provisioning + Installation

        /// <summary>
        /// Provisioning <c>Blob</c> replying operations <c>commands</c>
        /// </summary>
        /// <param name="operation">Specifies the <c>provisioning</c> operation to perform by the device.</param>
        /// <param name="blob">The provisioning data to provide in case it is an input <c>ImportUri</c> operation. Not required if the operation </param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the operation</param>
        /// <returns> Returns the provisioned file content.</returns>
        public Task<BlobData> ProvisioningAsync(string operation, BlobData blob = null, CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<BlobData>(RwxOperation.Installer, new
            {
                op = operation,
                data = blob?.Blob
            }, cancellationToken);
        }
        /// <summary>
        /// Prints the specified text - used to test that the user device is connected to
        /// </summary>
        /// <remarks>
        /// This is used to assist the test operator with confirming the right device is being tested.
        /// </remarks>
        public Task SendTestLabelAsync(string label, CancellationToken cancellationToken = default)
        {
            DeviceMessage m = new(RwxOperation.DiagTestLabel, new { label });
            return SendAsync(m, cancellationToken);
        }

        /// <summary>
        /// Authentication <c>Blob</c> replying operations <c>commands</c> 
        /// </summary>
        /// <param name="operation">Specifies the authentication operation to perform by the device.</param>
        /// <param name="blob">The authentication data to provide in case it is an input <c>Verify</c> operation. Not required if the operation is a provider operation like <c>Sign</c>. </param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the operation</param>
        /// <returns> Returns the signature of the passed authentication challenge. <c>Blob</c> is <c>null</c> if operation verifies the signature.</returns>
        public Task<BlobData> AuthAsync(string operation, BlobData blob = null, CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<BlobData>(RwxOperation.Auth, new
            {
                op = operation,
                data = blob?.Blob
            }, cancellationToken);
        }
        #endregion

        #region

        /// <summary>
        /// Gets the device settings
        /// </summary>
        public Task<DeviceSettings> GetDeviceSettingsAsync(CancellationToken cancellationToken = default) => ExecuteAsync<DeviceSettings>(new DeviceMessage(RwxOperation.Settings), cancellationToken);

        /// <summary>
        /// Listen to device settings updated event.
        /// </summary>
        /// <param name="handler">The action to take once the operation is completed.</param>
        public IDisposable WhenDeviceSettingsReceived(Func<DeviceSettings, Task> handler) => Subscribe(RwxOperation.Settings, handler);

        /// <summary>
        /// Sets a new language.
        /// </summary>
        /// <param name="language">The new language code.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public Task<DeviceSettings> SetLanguageAsync(string language, CancellationToken cancellationToken = default)
        {
            if (language.Length != 2 && language.Length != 5)
            {
                throw new ArgumentException($"{language} is not valid language code", nameof(language));
            }

            return ExecuteAsync<DeviceSettings>(RwxOperation.Settings, new { op = "Language", language }, cancellationToken);
        }

        /// <summary>
        /// Sets the buzzer enable flag
        /// </summary>
        /// <param name="enable">Buzzer enable flag</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public Task<DeviceSettings> SetBuzzerEnableAsync(bool enable, CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<DeviceSettings>(RwxOperation.Settings, new { op = "BuzzerEnable", enable }, cancellationToken);
        }

        /// <summary>
        /// Sets the registered flag
        /// </summary>
        /// <param name="enable">Registered flag</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public Task<DeviceSettings> SetRegisteredAsync(bool enable, CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<DeviceSettings>(RwxOperation.Settings, new { op = "Registered", enable }, cancellationToken);
        }

        /// <summary>
        /// Sets the always download flag
        /// </summary>
        /// <param name="enable">AlwaysDownload flag</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public Task<DeviceSettings> SetAlwaysDownloadAsync(bool enable, CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<DeviceSettings>(RwxOperation.Settings, new { op = "AlwaysDownload", enable }, cancellationToken);
        }

        /// <summary>
        /// Sets the wifi settings pincode
        /// </summary>
        /// <param name="pincode">WiFi settings pincode</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public Task<DeviceSettings> SetWiFiSettingsPincode(int pincode, CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<DeviceSettings>(RwxOperation.Settings, new { op = "WiFiSettingsPincode", pincode }, cancellationToken);
        }

        /// <summary>
        /// Sets the disable debug flag
        /// </summary>
        /// <param name="disable">debug flag</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public Task<DeviceSettings> SetDisableDebug(bool disable, CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<DeviceSettings>(RwxOperation.Settings, new { op = "DisableDebug", enable = disable }, cancellationToken);
        }

        /// <summary>
        /// Sets the debug authorization signature
        /// </summary>
        /// <param name="signature">signature to debug parameters</param>
        /// <param name="start">start date of the signature</param>
        /// <param name="expiry">expiry date of the signature</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public Task<DeviceSettings> SetDebugAuthorization(byte[] signature, uint start, uint expiry, CancellationToken cancellationToken = default)
        {
            byte[] serviceKey = new byte[72];

            System.Array.Copy(signature, serviceKey, signature.Length);
            byte[] time = System.BitConverter.GetBytes(start);
            if (!System.BitConverter.IsLittleEndian)
            {
                time = time.Reverse().ToArray();
            }
            System.Array.Copy(time, 0, serviceKey, 64, time.Length);
            time = System.BitConverter.GetBytes(expiry);
            if (!System.BitConverter.IsLittleEndian)
            {
                time = time.Reverse().ToArray();
            }
            System.Array.Copy(time, 0, serviceKey, 68, time.Length);

            return ExecuteAsync<DeviceSettings>(RwxOperation.Settings, new { op = "DebugAuthorization", data = serviceKey }, cancellationToken);
        }

        #endregion

        #region AFE

        /// <summary>
        /// Gets the trace subscription state
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the operation</param>
        /// <param name="subscribe">when set, leaves the subscription toggled to the new request. when unset the subscription state remains unchanged</param>
        public Task QueryAfeTraceAsync(bool? subscribe = default, CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<object>(RwxOperation.Trace, subscribe is null ? null : new Trace() { Boolean = subscribe }, cancellationToken);
        }

        /// <summary>
        /// Subscribes to AFE trace messages
        /// </summary>
        /// <param name="handler">this message handler is invoked upon receipt of a <c>TraceReply</c> message</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the operation</param>
        /// <remarks>
        /// This function subscribes to (or unsubscribes from) the asynchronous messages stating AFE layer traces.
        /// </remarks>
        public async Task<IDisposable> SubscribeAfeTraceAsync(Func<TraceReply, Task> handler = default, CancellationToken cancellationToken = default)
        {
            var ret = Subscribe(RwxOperation.Trace, handler);

            await SendAsync(new DeviceMessage(RwxOperation.Trace.Name, new RwxDevice.Model.AFE.Trace() { Boolean = handler != null }), cancellationToken);

            return ret;
        }

        /// <summary>
        /// Registers a handler for AFE traces
        /// </summary>
        /// <param name="handler">
        /// Receive AFE traces from device. The traces are received when the AFE CLI is execute, whether it is from the GUI or via commands.
        /// </param>
        public IDisposable WhenAfeTraceReceived(Func<TraceReply, Task> handler) => Subscribe(RwxOperation.Trace, handler);

        #endregion

        /// <summary>
        /// Runs the specified identification function
        /// </summary>
        /// <param name="type">the identification function code</param>
        /// <param name="timeout">The duration in seconds that the unit listens for a transponder</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the identify command.</param>
        /// <returns>the transponder information parameter</returns>
        public Task<TransponderInfo> ExecuteIdentificationAsync(int? type = default, float timeout = 15f, CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<TransponderInfo>(RwxOperation.Identify, new IdentifyArgs(type, timeout), cancellationToken);
        }

        public Task SnoopInitAsync(string protocolType, string serialNumber, CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<object>(RwxOperation.InitSnoop, new Model.Snoop.InitArgs(protocolType, serialNumber), cancellationToken);
        }

        /// <summary>
        /// Read the Snoop buffer
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the read.</param>
        /// <returns>Snoop report</returns>
        public Task<Report> SnoopReadAsync(CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<Report>(RwxOperation.ReadSnoop, cancellationToken);
        }

        /// <summary>
        /// Registers a callback to be invoked with ReadSnoop responses
        /// </summary>
        /// <param name="handler">
        /// Receive messages from device.
        /// </param>
        public IDisposable WhenSnoopReadReceived(Func<Report, Task> handler)
        {
            return Subscribe(RwxOperation.ReadSnoop, handler);
        }

        /// <summary>
        /// Subscribe Snoop buffer monitoring. User can detect in real time gain, noise and spike events, by a callback after each snoop call is received.
        /// </summary>
        /// <param name="handler">this message handler is invoked upon receipt of a <c>ReadSnoop</c> reply</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the operation</param>
        /// <remarks>
        /// This function subscribes to (or unsubscribes from) the asynchronous messages Snoop buffer monitoring.
        /// </remarks>
        public async Task<IDisposable> SubscribeSnoopReadAsync(Func<Report, Task> handler = default, CancellationToken cancellationToken = default)
        {
            var ret = Subscribe(RwxOperation.ReadSnoop, handler);

            await SendAsync(new DeviceMessage(RwxOperation.Subscription.Name, new Model.Subscription( RwxOperation.ReadSnoop, handler != null)), cancellationToken);

            return ret;
        }

        #region DeviceOnline

        public async Task<DeviceOnlineReply> ExecuteDeviceOnlineAsync(DeviceOnline deviceOnline, CancellationToken cancellationToken = default)
        {
            TimeSpan connectionTimeout = ConnectionTimeout;
            TimeSpan operationTimeout = OperationTimeout;

            ConnectionTimeout = TimeSpan.FromMinutes(10);
            OperationTimeout = TimeSpan.FromMinutes(10);

            try
            {
                return await ExecuteAsync<DeviceOnlineReply>(RwxOperation.DeviceOnline, deviceOnline, cancellationToken);
            }
            finally
            {
                ConnectionTimeout = connectionTimeout;
                OperationTimeout = operationTimeout;
            }
        }

        #endregion

        /// <summary>
        /// Sends a Wifi forget all request to the device
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the process.</param>
        public async Task SendForgetAllWifiAsync(CancellationToken cancellationToken = default)
        {
           await SendAsync(new DeviceMessage(RwxOperation.WiFiForget, new WifiForgetRequest { All = true }), cancellationToken);
        }

        /// <summary>
        /// Starts a production test
        /// </summary>
        /// <param name="mode">The production test mode. 0: Test mode to check if there's any led illumination on the units displays. 1: Verifies that it's enabled to access the memory section for production data sent from PAC.</param>
        /// <param name="hardware_type">The hardware type to start the test on.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the process.</param>
        public Task StartDiagAsync(int mode, int hardware_type, CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<object>(RwxOperation.DiagStart, new ProductionTestNumber(mode, hardware_type), cancellationToken);
        }

        /// <summary>
        /// Stops a production test
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the process.</param>

        public Task StopDiagAsync(CancellationToken cancellationToken = default)
        {
                return ExecuteAsync<object>(RwxOperation.DiagStop, cancellationToken);
        }

        /// <summary>
        /// Checks production test status
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the process.</param>
        /// <returns>
        /// DiagQueryResponse class contains the status information.
        /// </returns>

        public Task<DiagQueryResponse> QueryDiagAsync(CancellationToken cancellationToken = default)
        {
            return ExecuteAsync<DiagQueryResponse>(RwxOperation.DiagQuery, cancellationToken);
        }

        /// <summary>
        /// Launches test on hardware not fully configured.
        /// </summary>
        /// 
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> object that is used to cancel the process.</param>
        public Task LaunchTest(CancellationToken cancellationToken = default)
        {
            return SendAsync(new DeviceMessage(RwxOperation.DiagLaunchTest), cancellationToken);
        }

    }
}
