/*
 * Wraps an operation's result as an untyped value, which may be null.
 */
namespace RenraRa.AllaBex.Devices;

public class DeviceOperationResult {
    public DeviceOperationResult ( object? value ) => Value = value;
    public object? Value { get; }
}
