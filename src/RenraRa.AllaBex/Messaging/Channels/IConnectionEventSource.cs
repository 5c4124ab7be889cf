namespace RenraRa.AllaBex.Messaging.Channels;

public interface IConnectionEventSource {
    event EventHandler Connected;

    event EventHandler Disconnected;

    bool IsConnected { get; }

    /// <summary>Starts watching the connection; calling it again has no effect.</summary>
    void Start ();
}
