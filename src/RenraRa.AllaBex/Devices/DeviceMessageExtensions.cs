/*
 * Turns fault messages into DeviceException and builds replies that keep the request's operation
 * and id. The error code normally comes from the message. When the payload is a
 * SerializationException, the code is read instead from the raw bytes stored in its Data.
 */
using System.Runtime.Serialization;

namespace RenraRa.AllaBex.Devices;

public static class DeviceMessageExtensions {

    public static DeviceException AsDeviceException ( this DeviceMessage message ) =>
        message.AsDeviceException( message.Operation, message.Id, null );

    public static DeviceException AsDeviceException ( this DeviceMessage message, Func<int, string> descriptionProvider ) =>
        message.AsDeviceException( message.Operation, message.Id, descriptionProvider );

    public static DeviceException AsDeviceException ( this DeviceMessage message, string operation, Guid id,
            Func<int, string>? descriptionProvider ) {

        // Only fault messages convert, so callers check IsFault first.
        if ( message.IsFault is false ) {
            throw new InvalidOperationException( "Message does not have error information." );
        }

        var code = message.Code;
        var level = message.Severity;

        if ( message.Payload is SerializationException se ) {
            code = GetCodeFromSerializationException( se );
            level = 1;
        }

        // Without a provider the text is generic, e.g. "Error: 42" for code 42.
        var description = descriptionProvider?.Invoke( code ) ?? $"Error: {code}";
        return new DeviceException( description, operation, id, code, level );
    }

    static int GetCodeFromSerializationException ( SerializationException ex ) {

        if ( ex.Data.Contains( "Payload" ) is false ) {
            return int.MinValue;
        }

        var bytes = ( byte[]? )ex.Data[ "Payload" ] ?? Array.Empty<byte>();

        if ( bytes.Length < 4 ) {
            return int.MinValue;
        }

        // The first four bytes form a big-endian integer: bytes 0, 0, 1, 2 give 258, and a first
        // byte of 128 or more gives a negative code. Missing data or fewer than four bytes give
        // int.MinValue.
        return ( bytes[ 0 ] << 24 ) | ( bytes[ 1 ] << 16 ) | ( bytes[ 2 ] << 8 ) | bytes[ 3 ];
    }

    /// <summary>Creates a matching response message with a payload.</summary>
    public static DeviceMessage CreateResponse<T> ( this DeviceMessage message, T? payload ) =>
        new( message.Operation, payload, message.Id ) { Flags = message.Flags };

    /// <summary>Creates a matching response message with an error payload.</summary>
    public static DeviceMessage CreateErrorResponse ( this DeviceMessage message, int code, int severity )
        => new( message.Operation, message.Id ) {
            Code = code,
            Severity = severity,
            Flags = MessageFlags.Fault
        };
}
