using RenraRa.AllaBex.Messaging.Serialization;

namespace RenraRa.AllaBex.Messaging.Channels.SerialPort;

/// <summary>A channel over a serial port: each message is a header followed by as many bytes as the header says.</summary>
public class SerialPortChannel : IChannel, IDisposable {
    private readonly System.IO.Ports.SerialPort port;
    private readonly IMessageSerializer serializer;
    private readonly IHeaderProcessor headerProcessor;
    private readonly SemaphoreSlim writeLock = new( 1, 1 );
    private volatile bool reading;

    public SerialPortChannel ( System.IO.Ports.SerialPort port, IMessageSerializer serializer, IHeaderProcessor headerProcessor ) {
        this.port = port;
        this.serializer = serializer;
        this.headerProcessor = headerProcessor;
    }

    public bool IsOpen => reading && port.IsOpen;

    public event EventHandler<Message>? MessageReceived;

    public void Open () {
        port.Open();
        reading = true;
        _ = Task.Run( ReadAsync );
    }

    public async Task SendAsync ( Message message, CancellationToken cancellationToken = default ) {
        var data = serializer.Serialize( message );
        await writeLock.WaitAsync( cancellationToken );

        try {
            await port.BaseStream.WriteAsync( data, cancellationToken );
        } finally {
            writeLock.Release();
        }
    }

    private async Task ReadAsync () {
        try {
            var stream = port.BaseStream;
            var header = new byte[ headerProcessor.HeaderLength ];

            while ( true ) {
                await stream.ReadExactlyAsync( header );

                int length;
                while ( headerProcessor.TryGetMessageLength( header, out length ) is false ) {
                    // out of step: move on by one byte until a valid header turns up
                    Array.Copy( header, 1, header, 0, header.Length - 1 );
                    await stream.ReadExactlyAsync( header, header.Length - 1, 1 );
                }

                var frame = new byte[ header.Length + length ];
                header.CopyTo( frame, 0 );
                await stream.ReadExactlyAsync( frame, header.Length, length );

                MessageReceived?.Invoke( this, serializer.Deserialize( frame ) );
            }
        } catch ( Exception ) {
            // the port was closed or the device went away
        }

        Close();
    }

    private void Close () {
        reading = false;

        try {
            // disposing the stream first drops writes the broken link never takes, which port.Close() would wait for
            port.BaseStream.Dispose();
            port.Close();
        } catch ( Exception ) {
            // already gone
        }
    }

    public void Dispose () {
        Close();
        port.Dispose();
    }
}
