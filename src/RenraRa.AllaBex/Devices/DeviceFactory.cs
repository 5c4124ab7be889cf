/*
 * Turns connection strings into devices. The "Channel" key picks a registered channel factory, a
 * DeviceContext is built around it, and the subclass makes the concrete device from that context.
 */
using RenraRa.AllaBex.Messaging.Channels;

namespace RenraRa.AllaBex.Devices;

public abstract class DeviceFactory<T> : IDeviceFactory where T : IDevice {
    private readonly Dictionary<string, IChannelFactory> channelFactories;
    private readonly IOperationResolver operationResolver;

    protected DeviceFactory ( IEnumerable<IChannelFactory> channelFactories, IOperationResolver operationResolver ) {
        // Names are matched ignoring case, so "Serial" and "serial" find the same factory. Two
        // factories with the same name make ToDictionary throw ArgumentException.
        this.channelFactories = channelFactories.ToDictionary(
            x => x.Name,
            x => x,
            StringComparer.OrdinalIgnoreCase );

        this.operationResolver = operationResolver;
    }

    public IDevice Create ( string connectionString ) {
        var connection = ConnectionString.Parse( connectionString );
        // A missing "Channel" key throws InvalidOperationException from GetValue before any
        // lookup.
        string channelType = connection.GetValue( "Channel" );

        if ( channelFactories.TryGetValue( channelType, out var factory ) is false ) {
            throw new InvalidOperationException( $"Channel factory {channelType} is not registered." );
        }

        var context = new DeviceContext( factory, operationResolver, connection );
        return CreateDevice( context );
    }

    protected abstract T CreateDevice ( DeviceContext context );
}
