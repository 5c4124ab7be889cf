using System.Runtime.Serialization;

namespace RenraRa.AllaBex.Devices;

/// <summary>Represents errors that occur in a device.</summary>
[Serializable]
public class DeviceException : Exception {
    /// <summary>
    /// Code and severity are kept as given; no range is enforced.
    /// </summary>
    public DeviceException ( string message, string operation, Guid id, int code, int severity )
        : base( message ) {
        Operation = operation;
        Id = id;
        Code = code;
        Severity = severity;
    }

    /// <summary>
    /// Reads the keys written by GetObjectData; the names must stay identical in both places.
    /// </summary>
    protected DeviceException ( SerializationInfo info, StreamingContext context )
        : base( info, context ) {
        Id = ( Guid )info.GetValue( "Id", typeof( Guid ) ) !;
        Code = info.GetInt32( "Code" );
        Severity = info.GetInt32( "Severity" );
        Operation = info.GetString( "Operation" )!;
    }

    /// <summary>Gets the operation where the error occurred.</summary>
    public string Operation { get; }

    /// <summary>Gets the identifier of the the operation.</summary>
    public Guid Id { get; }

    /// <summary>Gets the error code.</summary>
    public int Code { get; }

    /// <summary>Gets the severity of the error.</summary>
    public int Severity { get; }

    /// <summary>
    /// Renaming any key here breaks deserialization of instances written with the old name.
    /// </summary>
    public override void GetObjectData ( SerializationInfo info, StreamingContext context ) {
        base.GetObjectData( info, context );
        info.AddValue( "Id", Id );
        info.AddValue( "Code", Code );
        info.AddValue( "Severity", Severity );
        info.AddValue( "Operation", Operation );
    }
}
