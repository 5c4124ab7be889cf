namespace RenraRa.AllaBex.Messaging.Channels;

/// <summary>Opens a channel and keeps it open, raising an event when the connection is made or lost.</summary>
public class ChannelConnector : IConnectionEventSource, IDisposable {
    private readonly IChannel channel;
    private readonly CancellationTokenSource polling = new();
    private int started;

    public ChannelConnector ( IChannel channel ) => this.channel = channel;

    public TimeSpan PollingInterval { get; set; } = TimeSpan.FromSeconds( 1 );

    public bool IsConnected { get; private set; }

    public event EventHandler? Connected;

    public event EventHandler? Disconnected;

    public void Start () {
        if ( Interlocked.Exchange( ref started, 1 ) == 0 ) {
            _ = PollAsync();
        }
    }

    private async Task PollAsync () {
        while ( polling.IsCancellationRequested is false ) {
            if ( IsConnected && channel.IsOpen is false ) {
                IsConnected = false;
                Disconnected?.Invoke( this, EventArgs.Empty );
            }

            if ( IsConnected is false ) {
                try {
                    channel.Open();
                    IsConnected = true;
                } catch ( Exception ) {
                    // not there yet: try again on the next poll
                }

                if ( IsConnected ) {
                    Connected?.Invoke( this, EventArgs.Empty );
                }
            }

            try {
                await Task.Delay( PollingInterval, polling.Token );
            } catch ( OperationCanceledException ) {
                return;
            }
        }
    }

    public void Dispose () => polling.Cancel();
}
