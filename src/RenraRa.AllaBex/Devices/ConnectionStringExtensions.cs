/*
 * Reads typed settings out of a ConnectionString by key. Each type has two overloads. The one
 * without a default goes through GetValue(key) and throws InvalidOperationException when the key
 * is absent. The one with a default returns that default when the key is absent, but still lets
 * Parse throw on malformed text, except for TimeSpan.
 */
namespace RenraRa.AllaBex.Devices;

public static class ConnectionStringExtensions {

    public static string GetValue ( this ConnectionString connectionString, string key, string defaultValue )
        => connectionString.TryGetValue( key, out string value ) is false
            ? defaultValue
            : value;

    /// <summary>
    /// A missing key is an error here, and the message carries the key name, e.g. "Value not
    /// defined: Channel".
    /// </summary>
    public static string GetValue ( this ConnectionString connectionString, string key )
        => connectionString.TryGetValue( key, out string value ) is false
            ? throw new InvalidOperationException( $"Value not defined: {key}" )
            : value;

    public static int GetInt32 ( this ConnectionString connectionString, string name )
        => int.Parse( connectionString.GetValue( name ) );

    public static int GetInt32 ( this ConnectionString connectionString, string name, int defaultValue ) =>
        connectionString.TryGetValue( name, out var value ) is false
            ? defaultValue
            : int.Parse( value );

    public static uint GetUInt32 ( this ConnectionString connectionString, string name )
        => uint.Parse( connectionString.GetValue( name ) );

    public static uint GetUInt32 ( this ConnectionString connectionString, string name, uint defaultValue ) =>
        connectionString.TryGetValue( name, out var value ) is false
            ? defaultValue
            : uint.Parse( value );

    public static long GetInt64 ( this ConnectionString connectionString, string name )
        => long.Parse( connectionString.GetValue( name ) );

    public static long GetInt64 ( this ConnectionString connectionString, string name, long defaultValue ) =>
        connectionString.TryGetValue( name, out var value ) is false
            ? defaultValue
            : long.Parse( value );

    public static ulong GetUInt64 ( this ConnectionString connectionString, string name )
        => ulong.Parse( connectionString.GetValue( name ) );

    public static ulong GetUInt64 ( this ConnectionString connectionString, string name, ulong defaultValue ) =>
        connectionString.TryGetValue( name, out var value ) is false
            ? defaultValue
            : ulong.Parse( value );

    public static Guid GetGuid ( this ConnectionString connectionString, string name )
        => Guid.Parse( connectionString.GetValue( name ) );

    public static Guid GetGuid ( this ConnectionString connectionString, string name, Guid defaultValue ) =>
        connectionString.TryGetValue( name, out var value ) is false
            ? defaultValue
            : Guid.Parse( value );

    /// <summary>
    /// A bare number is read as milliseconds and anything else as TimeSpan text. "1500" gives 1.5
    /// seconds and "00:00:05" gives 5 seconds, while "5" gives 5 milliseconds rather than the 5
    /// days TimeSpan.Parse alone would give. A missing key throws from GetValue, and text in
    /// neither form throws from TimeSpan.Parse.
    /// </summary>
    public static TimeSpan GetTimeSpan ( this ConnectionString connectionString, string name ) {
        var stringValue = connectionString.GetValue( name );
        return double.TryParse( stringValue, out var milliseconds ) switch {
            true => TimeSpan.FromMilliseconds( milliseconds ),
            false => TimeSpan.Parse( stringValue )
        };
    }

    /// <summary>
    /// Unlike the other defaulted getters, this one also falls back to the default when the text is
    /// neither a number of milliseconds nor TimeSpan text, so malformed input does not throw.
    /// </summary>
    public static TimeSpan GetTimeSpan ( this ConnectionString connectionString, string name, TimeSpan defaultValue ) =>
        connectionString.TryGetValue( name, out var stringValue ) switch {
            false => defaultValue,
            true when double.TryParse( stringValue, out double milliseconds ) => TimeSpan.FromMilliseconds( milliseconds ),
            _ when TimeSpan.TryParse( stringValue, out var result ) => result,
            _ => defaultValue,
        };
}
