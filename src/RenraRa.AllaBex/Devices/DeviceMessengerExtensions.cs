/*
 * Runs an operation whose result is not needed by executing it with object as the result type.
 */
namespace RenraRa.AllaBex.Devices;

public static class DeviceMessengerExtensions {
    public static Task ExecuteAsync ( this IDeviceMessenger messenger, DeviceMessage message,
            CancellationToken token = default )
        => messenger.ExecuteAsync<object>( message, token );
}
