using System;
namespace RenraRa.AllaBex.Devices.Connectors.Usb;

/// <summary>
/// Values are stored as passed, without null checks, so handlers may receive null.
/// </summary>
public class DeviceDiscoveredEventArgs : EventArgs {

    /// <summary>
    ///     Initializes a new instance of the <see cref="DeviceDiscoveredEventArgs" /> class.
    /// </summary>
    public DeviceDiscoveredEventArgs(Guid productId, IDevice device) {
        ProductId = productId;
        Device    = device;
    }


    public Guid ProductId { get; }

    public IDevice Device { get; }
}


/// <summary>
/// Carries the failure and the connection string of a device that could not be identified.
/// </summary>
public class DeviceIdentificationFailedEventArgs : EventArgs {

    /// <summary>
    ///     Initializes a new instance of the <see cref="DeviceIdentificationFailedEventArgs" /> class.
    /// </summary>
    public DeviceIdentificationFailedEventArgs(Exception error, string connectionString) {
        Error            = error;
        ConnectionString = connectionString;
    }


    public Exception Error { get; }

    public string ConnectionString { get; }
}
