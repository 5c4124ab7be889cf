/*
 * Defines the watcher contract and its shared base. Subclasses discover port names and call
 * CheckPort, which builds a device through the device factory, asks it to identify itself and
 * reports the result through two events. Filters added through AddFilter are kept in a set guarded
 * by a static lock that every watcher instance shares.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Versioning;
namespace RenraRa.AllaBex.Devices.Connectors.Usb;

public interface IUsbWatcher {
    void AddFilter(Func<UsbDeviceDescriptor, bool> filter);
    void Start();
    void Stop();
    event EventHandler<DeviceDiscoveredEventArgs>? DeviceDiscovered;
    event EventHandler<DeviceIdentificationFailedEventArgs>? DeviceIdentificationFailed;
}

[SupportedOSPlatform(platformName: "windows")]
public abstract class UsbWatcherBase : IUsbWatcher, IDisposable {

    protected static readonly object Locker = new object();


    private readonly IDeviceFactory _deviceFactory;
    

    private bool _isDisposed;


    /// <summary>
    /// Because this is a set, adding the same delegate instance twice keeps only one entry.
    /// </summary>
    protected HashSet<Func<UsbDeviceDescriptor, bool>> Filters { get; }


    protected UsbWatcherBase(IDeviceFactory deviceFactory) {
        ArgumentNullException.ThrowIfNull(deviceFactory, nameof(deviceFactory));

        _deviceFactory = deviceFactory;
        Filters        = new HashSet<Func<UsbDeviceDescriptor, bool>>();
    }


    public void AddFilter(Func<UsbDeviceDescriptor, bool> filter) {
        lock (Locker) {
            Filters.Add(filter);
        }
    }

    
    public void Start() {
        if (_isDisposed) {
            // Start refuses to run after Dispose, but Stop has no such check.
            throw new ObjectDisposedException(nameof(UsbWatcher));
        }

        OnStart();
    }

    protected abstract void OnStart();

    
    public void Stop() {
        OnStop();
    }

    protected abstract void OnStop();

    protected async Task CheckPort(string portName) {
        string connectionString = $"Channel=USB;Port={portName}";
        IDevice device          = _deviceFactory.Create(connectionString: connectionString);

        try {
            if (device is not IIdentifiable identifiable) {
                throw new NotSupportedException(message: "Device does not support identification.");
            }

            // Identification gets two seconds. A timeout or any other exception, including the
            // NotSupportedException above, is reported through DeviceIdentificationFailed together
            // with the connection string.
            using (CancellationTokenSource timeoutSource = new CancellationTokenSource(millisecondsDelay: 2000)) {
                Guid? productId = await identifiable.IdentifyAsync(timeoutSource.Token);

                if (productId is not null) {
                    // On success the device goes to subscribers undisposed, so ownership passes
                    // with the event; a null product ID or a failure falls through to disposal.
                    DeviceDiscovered?.Invoke(sender: this, e: new DeviceDiscoveredEventArgs(productId: productId.Value, device: device));
                    return;
                }
            }
        }
        catch (Exception ex) {
            DeviceIdentificationFailed?.Invoke(sender: this, e: new DeviceIdentificationFailedEventArgs(error: ex, connectionString: connectionString));
        }

        (device as IDisposable)?.Dispose();
    }

    protected virtual void Dispose(bool disposing) {
        if (_isDisposed || disposing is false) {
            return;
        }

        Stop();
        _isDisposed = true;
    }


    public event EventHandler<DeviceDiscoveredEventArgs>? DeviceDiscovered;

    public event EventHandler<DeviceIdentificationFailedEventArgs>? DeviceIdentificationFailed;

    public void Dispose() {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
