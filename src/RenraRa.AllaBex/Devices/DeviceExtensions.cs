using RenraRa.AllaBex.Devices.Extensibility;

namespace RenraRa.AllaBex.Devices;

public static class DeviceExtensions {

    /// <summary>
    /// Returns null for devices that do not implement IDeviceMessenger.
    /// </summary>
    public static IDeviceMessenger? GetMessenger ( this IDevice device ) => device as IDeviceMessenger;

    /// <summary>Sends an acknowledgment to a device-initiated message.</summary>
    /// <param name="device">The device that owns the message.</param>
    /// <param name="message">The message for which to send an acknowledgment.</param>
    public static async Task AcknowledgeAsync ( this IDevice device, DeviceMessage message ) {
        // Only device-initiated messages carrying an id are acknowledged; anything else is ignored
        // without error.
        if ( message.IsDeviceInitiated is false || message.Id == Guid.Empty ) {
            return;
        }

        // A device without a messenger cannot reply, so the acknowledgment is skipped.
        if ( device.GetMessenger() is not { } messenger ) {
            return;
        }

        // Reading IsDeviceInitiated above has already folded the header byte into Flags. The reply
        // therefore copies the decoded flags along with the operation and id.
        var response = new DeviceMessage( message.Operation, message.Id ) {
            Flags = message.Flags,
        };

        await messenger.SendAsync( response );
    }

    public static T? GetExtension<T> ( this IDevice device ) where T : class =>
        device is IExtensible extensible ? extensible.GetExtension<T>() : default;
}
