/*
 * A message for one device operation, carrying its name, error code, severity and flag bits. The
 * flags may arrive as a "--header-byte" property, which is unpacked the first time a flag is read.
 */
using RenraRa.AllaBex.Messaging;

namespace RenraRa.AllaBex.Devices;

public class DeviceMessage : Message {
    public DeviceMessage ( string operation, Guid? id = null ) : base( null, id )
        => Operation = operation;

    public DeviceMessage ( string operation, object? payload, Guid? id = null ) : base( payload, id )
        => Operation = operation;

    public string Operation { get; }
    /// <summary>
    /// A nonzero code counts as a fault only with a positive severity, so code 5 with severity 0 is
    /// not a fault unless the Fault flag is set.
    /// </summary>
    public bool IsFault => HasFlag( MessageFlags.Fault ) || ( Code != 0 && Severity > 0 );
    public bool IsDeviceInitiated => HasFlag( MessageFlags.DeviceInitiated );
    public int Code { get; internal set; }
    public int Severity { get; internal set; }

    public MessageFlags Flags { get; set; }

    private void ConsumeHeaderByte () {

        if ( Properties.Remove( "--header-byte", out string? value ) is false ) {
            return;
        }

        if ( int.TryParse( value, out int byteValue ) is false ) {
            return;
        }

        // Only the top two bits are kept: a header value of "197" gives 197 & 192 = 192. The
        // property was removed above, so later reads use Flags as it stands.
        Flags = ( MessageFlags ) ( byteValue & 0b1100_0000 );
    }

    private bool HasFlag ( MessageFlags flag ) {
        ConsumeHeaderByte();
        return Flags.HasFlag( flag );
    }
}

public class DeviceMessage<T> : DeviceMessage {
    public DeviceMessage ( string operation, T payload, Guid? id = null ) : base( operation, payload, id ) { }

    public new T? Payload => ( T? ) base.Payload;
}
