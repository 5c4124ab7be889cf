/*
 * Sets up the desktop application on a generic host, which supplies configuration, dependency
 * injection and telemetry for the device services. Building the host in the constructor also asks
 * any other running copy of the program to close. OnStartup starts the host, shows the main window
 * and then starts USB watching against the device manager. OnExit undoes this in reverse: it stops
 * the watcher, stops the host and then disposes it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using RenraRa.AllaBex.MyKeysProApiClient;
using RenraRa.AllaBex.MyKeysProTokenProvider;
using RenraRa.AllaBex.MyKeysProTokenProvider.Options;
using RenraRa.AllaBex.ServiceModel.ServiceClient;
using RenraRa.AllaBex.Devices.Connectors.Usb;
using RenraRa.AllaBex.GulliverDeviceApiClient;
using RenraRa.AllaBex.RwxDevice;
using RenraRa.AllaBex.RwxDevice.Integration.Usb;
using RenraRa.AllaBex.GulliverEndUserTools.Common;
using RenraRa.AllaBex.GulliverEndUserTools.Common.Services;
using RenraRa.AllaBex.Common.WPF.UpdateHandler;
using Microsoft.ApplicationInsights.WorkerService;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace RenraRa.AllaBex.GulliverEndUserTools.DeviceSetupUtility
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private readonly IHost host;
        /// <summary>
        /// Assigned only in OnStartup, and kept in a field so that OnExit can stop the same
        /// watcher.
        /// </summary>
        private IUsbWatcher usbWatcher = default!;

        public App()
        {
            // Build runs the ConfigureServices callback, so closing other instances happens while
            // App is being constructed, before any window opens.
            host = Host.CreateDefaultBuilder()
                .ConfigureAppConfiguration((context, builder) =>
                {
                    // The true argument makes the JSON file optional, and environment variables
                    // added after it override the same keys.
                    builder.AddJsonFile("appsettings.json", true);
                    builder.AddEnvironmentVariables();
                })
                .ConfigureServices((context, services) =>
                {
                    CloseOtherInstanceOfSameApp();
                    ConfigureServices(context.Configuration, services);
                })
                .Build();
        }

        private void ConfigureServices(
            IConfiguration configuration,
            IServiceCollection services)
        {
            services.AddSingleton(configuration);
            
            services
                .AddRwxDevice();

            services
                .AddPublicClientApplicationTokenProvider(options => configuration.Bind("PublicClientApplicationOptions", options));

            services
                .AddServiceClient(options => configuration.Bind("ServiceClient", options));

            services
                .AddMyKeysProApiClient();

            services.AddGulliverDeviceApiClient();
            services.UseGulliverDeviceApiDfuDownloader();

            services
                .AddUpdateHandler();

            services
                .AddTransient<IDeviceAppLayer, DeviceAppLayer>();

            // A singleton, so the window shown at startup is the one instance the container hands
            // out.
            services
                .AddSingleton<MainWindow>();

            // Reads a nested key with colon-separated sections, for example an environment
            // variable named ApplicationInsights__RWDesktopTools__InstrumentationKey.
            var key = configuration["ApplicationInsights:RWDesktopTools:InstrumentationKey"];
            services.AddApplicationInsightsTelemetryWorkerService(key);
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            // The host must be started before services are resolved, so hosted services are
            // running when the window appears.
            await host.StartAsync();

            var window = host.Services.GetRequiredService<MainWindow>();
            window.Show();

            usbWatcher = host.Services.GetRequiredService<IUsbWatcher>();

            var deviceManager = host.Services.GetRequiredService<IRwxMutableDeviceManager>();
            usbWatcher.StartWithDeviceManager(deviceManager);

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            using (host)
            {
                // Stopped before the host, so no further device events arrive while services shut
                // down.
                usbWatcher.Stop();

                // waited for here: the process ends once OnExit returns
                Task.Run(() => host.StopAsync(TimeSpan.FromSeconds(5))).Wait();
            }

            base.OnExit(e);
        }

        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr handle);

        private void CloseOtherInstanceOfSameApp()
        {
            var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            var assemblyFileName = Assembly.GetExecutingAssembly().Location;

            // Matches processes whose name equals the assembly name, and excludes this process by
            // its id.
            var otherRunningInstances = Process.GetProcessesByName(assemblyName!)
                .Where(x => x.Id != Process.GetCurrentProcess().Id)
                .ToArray();

            foreach (var otherRunningInstance in otherRunningInstances)
            {
                try
                {
                    // Asks the other instance to close its main window rather than killing the
                    // process.
                    otherRunningInstance.CloseMainWindow();
                }
                catch (Exception exception)
                {
                    // If the request throws, the user is told, the other window is brought to the
                    // front, and no further instances are tried.
                    MessageBox.Show("Application already started!");
                    SetForegroundWindow(otherRunningInstance.MainWindowHandle);
                    break;
                }
            }

            // Releases every Process handle, including those not reached after a break.
            foreach (var otherRunningInstance in otherRunningInstances)
            {
                otherRunningInstance.Dispose();
            }
        }
    }
}
