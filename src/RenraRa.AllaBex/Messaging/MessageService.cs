using System.Collections.Concurrent;
using RenraRa.AllaBex.Devices.Infrastructure;
using RenraRa.AllaBex.Messaging.Channels;

namespace RenraRa.AllaBex.Messaging;

public class MessageService : IMessageService, IDisposable {
    private readonly IChannel channel;
    private readonly IConnectionEventSource connectionEvents;
    private readonly List<Func<Message, Task>> handlers = new();
    private readonly ConcurrentDictionary<Guid, TaskCompletionSource<Message>> requests = new();

    public MessageService ( IChannel channel, IConnectionEventSource connectionEvents ) {
        this.channel = channel;
        this.connectionEvents = connectionEvents;
        channel.MessageReceived += OnMessageReceived;
        connectionEvents.Disconnected += OnDisconnected;
    }

    public Task SendAsync ( Message message, CancellationToken cancellationToken = default )
        => channel.SendAsync( message, cancellationToken );

    public async Task<Message> RequestAsync ( Message request, CancellationToken cancellationToken = default ) {
        var reply = new TaskCompletionSource<Message>( TaskCreationOptions.RunContinuationsAsynchronously );
        requests[ request.Id ] = reply;
        using var registration = cancellationToken.Register( () => reply.TrySetCanceled( cancellationToken ) );

        try {
            await channel.SendAsync( request, cancellationToken );
            return await reply.Task;
        } finally {
            requests.TryRemove( request.Id, out _ );
        }
    }

    public IDisposable Subscribe ( Func<Message, Task> handler ) {
        lock ( handlers ) {
            handlers.Add( handler );
        }

        return new Disposable( () => {
            lock ( handlers ) {
                handlers.Remove( handler );
            }
        } );
    }

    private void OnMessageReceived ( object? sender, Message message ) {
        if ( requests.TryGetValue( message.Id, out var reply ) ) {
            reply.TrySetResult( message );
        }

        Func<Message, Task>[] current;
        lock ( handlers ) {
            current = handlers.ToArray();
        }

        foreach ( var handler in current ) {
            try {
                _ = handler( message );
            } catch ( Exception ) {
                // a failing subscriber does not stop the others
            }
        }
    }

    private void OnDisconnected ( object? sender, EventArgs e ) {
        foreach ( var reply in requests.Values ) {
            reply.TrySetException( new IOException( "The connection was lost." ) );
        }
    }

    public void Dispose () {
        channel.MessageReceived -= OnMessageReceived;
        connectionEvents.Disconnected -= OnDisconnected;
    }
}
