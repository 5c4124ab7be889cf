using System.Collections.ObjectModel;

namespace RenraRa.AllaBex.Devices;

/// <summary>The <c>Key=Value;Key=Value</c> settings of a device connection; keys ignore case.</summary>
public class ConnectionString : ReadOnlyDictionary<string, string> {
    private ConnectionString ( IDictionary<string, string> values ) : base( values ) { }

    public static ConnectionString Parse ( string connectionString ) => new(
        connectionString
            .Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries )
            .Select( x => x.Split( '=', 2 ) )
            .ToDictionary( x => x[ 0 ].Trim(), x => x.Length > 1 ? x[ 1 ].Trim() : string.Empty,
                StringComparer.OrdinalIgnoreCase ) );
}
