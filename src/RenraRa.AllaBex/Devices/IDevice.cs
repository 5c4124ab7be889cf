namespace RenraRa.AllaBex.Devices;

/// <summary>
/// Common device interface.
/// </summary>
public interface IDevice
{
    /// <summary>
    /// Device identifier assigned by the operating system, typically its USB device instance identifier.
    /// </summary>
    Guid Id { get; }

    /// <summary>
    /// Unique serial number assigned to the device.
    /// </summary>
    string SerialNumber { get; }

    /// <summary>
    /// Gets the device type.
    /// </summary>
    /// <remarks>
    /// Physical device accepts a valid <c>Id</c> GUID.
    /// Virtual device, on the other hand, do not expose their identifiers via external means (like Win32 API or libusb).
    /// The <see cref="IDevice.Id"/> property will be <see cref="Guid.Empty"/>.
    /// </remarks>
    DeviceType DeviceType { get; }
}
