namespace RenraRa.AllaBex.Devices;

/// <summary>Contains context information used when executing a device operation.</summary>
public class DeviceOperationContext {

    /// <summary>Initializes a new instance of the <see cref="DeviceOperationContext"/> class.</summary>
    /// <param name="device">The device that owns the operation.</param>
    /// <param name="message">The request message.</param>
    public DeviceOperationContext ( IDevice device, DeviceMessage message ) {
        // Result starts null. Each SetResult call replaces it, so a null Result means "not set",
        // not a null value.
        Device = device;
        Message = message;
    }

    /// <summary>Gets the device that owns the operation.</summary>
    public IDevice Device { get; }

    /// <summary>Gets the request message.</summary>
    public DeviceMessage Message { get; }

    /// <summary>Gets the operation result, if available.</summary>
    public DeviceOperationResult? Result { get; private set; }

    /// <summary>Registers an operation result.</summary>
    /// <typeparam name="T">The value type.</typeparam>
    /// <param name="result">The operation result.</param>
    public DeviceOperationResult SetResult<T> ( T result ) => Result = new DeviceOperationResult( result );
}
