/*
 * Maps operation names, ignoring case, to the message type used to read their replies and to the
 * handler that runs them. RegisterOperation fills both maps from DeviceOperation metadata.
 */
using RenraRa.AllaBex.Messaging;

namespace RenraRa.AllaBex.Devices;

public class OperationResolver : IOperationResolver,IOperationRegistry,IMessageTypeResolver {
    private readonly HandlerFactory handlerFactory;
    private readonly Dictionary<string, Type> types = new( StringComparer.OrdinalIgnoreCase );
    private readonly Dictionary<string,IDeviceOperationHandler> handlers = new( StringComparer.OrdinalIgnoreCase );

    public OperationResolver ( IEnumerable<DeviceOperation> operations, HandlerFactory? handlerFactory = null ) {
        // The default factory needs handler types with a public parameterless constructor.
        this.handlerFactory = handlerFactory ?? ( x => ( IDeviceOperationHandler ) Activator.CreateInstance( x )! );

        foreach ( var operation in operations ) {
            RegisterOperation( operation );
        }
    }

    public void RegisterOperation ( DeviceOperation operation ) {

        // register the generic message type
        var returnType = operation.ReturnType ?? typeof( object );
        // An operation "Read" with return type int maps to DeviceMessage<int>, and one without a
        // return type maps to DeviceMessage<object>. Registering a name again replaces both
        // entries.
        types[ operation.Name ] = typeof( DeviceMessage<> ).MakeGenericType( returnType );

        // register the operation handler
        var handlerType = operation.HandlerType ?? typeof( DeviceOperationHandler<> ).MakeGenericType( returnType );
        // One handler instance is created per operation and reused for every call.
        handlers[ operation.Name ] = handlerFactory( handlerType );
    }

    public IDeviceOperationHandler ResolveHandler ( string operation ) => handlers.TryGetValue( operation, out var handler )
        ? handler
        : throw new InvalidOperationException( $"Unknown operation: {operation}" );

    public Type ResolveMessageType ( string operation ) => types.TryGetValue( operation, out var type )
        ? type
        : throw new InvalidOperationException( $"Unknown operation: {operation}" );
}
