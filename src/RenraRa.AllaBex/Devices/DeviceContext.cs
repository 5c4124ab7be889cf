/*
 * Bundles the message service, connection event source, operation resolver and parsed connection
 * string that a device works with. The first constructor builds the stack itself: the factory
 * makes a channel, a ChannelConnector watches it, and a MessageService is built on both. The
 * second constructor takes ready-made parts.
 */
using RenraRa.AllaBex.Messaging;
using RenraRa.AllaBex.Messaging.Channels;

namespace RenraRa.AllaBex.Devices;

public sealed class DeviceContext : IDisposable {
    /// <summary>
    /// Held only so Dispose can release it; it is null when the second constructor gets no channel.
    /// </summary>
    private readonly IChannel? channel;

    public DeviceContext ( IChannelFactory channelFactory, IOperationResolver operationResolver,
            ConnectionString connection ) {

        channel = channelFactory.Create( connection );

        // The polling interval comes from the "Polling Interval" key, as milliseconds or TimeSpan
        // text, and is 1 second when the key is absent or unreadable.
        var connectionEvents = new ChannelConnector( channel ) {
            PollingInterval = connection.GetTimeSpan( "Polling Interval", TimeSpan.FromSeconds( 1 ) ),
        };

        ConnectionEvents = connectionEvents;

        MessageService = new MessageService( channel, connectionEvents );
        OperationResolver = operationResolver;
        ConnectionString = connection;
    }

    public DeviceContext ( IMessageService messageService, IConnectionEventSource connectionEvents, IChannel? channel,
            IOperationResolver operationResolver, string connectionString ) {
        MessageService = messageService;
        ConnectionEvents = connectionEvents;
        ConnectionString = ConnectionString.Parse( connectionString );
        OperationResolver = operationResolver;
        this.channel = channel;
    }

    public IMessageService MessageService { get; }

    public IConnectionEventSource ConnectionEvents { get; }

    public IOperationResolver OperationResolver { get; }

    public ConnectionString ConnectionString { get; }

    /// <summary>
    /// Releases parts in reverse of construction order: the service, then connection events, then
    /// the channel beneath them. Parts that are not IDisposable are skipped.
    /// </summary>
    public void Dispose () {
        if (MessageService is IDisposable disposableService) {
            disposableService.Dispose();
        }

        if (ConnectionEvents is IDisposable disposableEvents) {
            disposableEvents.Dispose();
        }

        if (channel is IDisposable disposableChannel) {
            disposableChannel.Dispose();
        }
    }
}
