namespace RenraRa.AllaBex.Devices;

/// <summary>
/// An object that can be connected and monitored for its connection state.
/// </summary>
public interface IConnectable
{
    /// <summary>
    /// Event that is triggered when a connection is established.
    /// </summary>
    event EventHandler<EventArgs> Connected;

    /// <summary>
    /// Event that is triggered when a connection is broken.
    /// </summary>
    event EventHandler<EventArgs> Disconnected;

    /// <summary>
    /// Gets a value indicating whether the object is currently connected.
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Gets or sets the maximum duration to wait to establish a connection.
    /// </summary>
    TimeSpan ConnectionTimeout { get; set; }

    /// <summary>
    /// Gets a list of key/value pairs for descriptive identification when debugging or displaying connections in a GUI.
    /// </summary>
    IReadOnlyDictionary<string, string> ConnectionProperties { get; }

    /// <summary>
    /// Waits for the device to become ready/connected.
    /// </summary>
    /// <param name="timeout">Maximum time to wait.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task WaitForConnectionAsync(TimeSpan timeout, CancellationToken cancellationToken = default);

    /// <summary>
    /// Waits for the device to become ready/connected.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task WaitForConnectionAsync(CancellationToken cancellationToken = default);
}
