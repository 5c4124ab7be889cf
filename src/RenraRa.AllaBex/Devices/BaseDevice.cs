using System.Runtime.Serialization;
using RenraRa.AllaBex.Devices.Extensibility;
using RenraRa.AllaBex.Messaging;

namespace RenraRa.AllaBex.Devices;

/// <summary>A device reached through a <see cref="DeviceContext"/>: connection, messages, operations and errors.</summary>
public abstract class BaseDevice : IBaseDevice {
    private readonly DeviceContext context;
    private readonly List<Action<DeviceMessage>> interceptors = new();
    private readonly List<IDisposable> disposables = new();
    private readonly Dictionary<Type, IDeviceExtension> extensions = new();

    protected BaseDevice ( DeviceContext context ) {
        this.context = context;
        context.ConnectionEvents.Connected += OnChannelConnected;
        context.ConnectionEvents.Disconnected += OnChannelDisconnected;
    }

    public abstract Guid Id { get; }

    public abstract string SerialNumber { get; }

    public virtual DeviceType DeviceType => DeviceType.Physical;

    public event EventHandler<EventArgs>? Connected;

    public event EventHandler<EventArgs>? Disconnected;

    public bool IsConnected { get; private set; }

    public TimeSpan ConnectionTimeout { get; set; } = TimeSpan.FromSeconds( 5 );

    public TimeSpan OperationTimeout { get; set; } = TimeSpan.FromSeconds( 10 );

    public IReadOnlyDictionary<string, string> ConnectionProperties => context.ConnectionString;

    public abstract Task<Guid?> IdentifyAsync ( CancellationToken cancellationToken = default );

    private void OnChannelConnected ( object? sender, EventArgs e ) => OnConnected();

    /// <summary>Called when the link is up; publishes the connected state.</summary>
    protected virtual void OnConnected () {
        IsConnected = true;
        Connected?.Invoke( this, EventArgs.Empty );
    }

    private void OnChannelDisconnected ( object? sender, EventArgs e ) {
        IsConnected = false;
        Disconnected?.Invoke( this, EventArgs.Empty );
    }

    protected virtual string GetErrorDescription ( int errorCode ) => $"Error: {errorCode}";

    /// <summary>Registers an action applied to every outbound message.</summary>
    protected void Intercept ( Action<DeviceMessage> interceptor ) => interceptors.Add( interceptor );

    public async Task WaitForConnectionAsync ( TimeSpan timeout, CancellationToken cancellationToken = default ) {
        var connection = context.ConnectionEvents;
        var connected = new TaskCompletionSource( TaskCreationOptions.RunContinuationsAsynchronously );
        EventHandler onConnected = ( _, _ ) => connected.TrySetResult();
        connection.Connected += onConnected;

        try {
            connection.Start();
            if ( connection.IsConnected is false ) {
                await connected.Task.WaitAsync( timeout, cancellationToken );
            }
        } finally {
            connection.Connected -= onConnected;
        }
    }

    public Task WaitForConnectionAsync ( CancellationToken cancellationToken = default )
        => WaitForConnectionAsync( ConnectionTimeout, cancellationToken );

    public async Task SendAsync ( DeviceMessage message, CancellationToken cancellationToken = default ) {
        await WaitForConnectionAsync( ConnectionTimeout, cancellationToken );
        interceptors.ForEach( x => x( message ) );
        await context.MessageService.SendAsync( message, cancellationToken );
    }

    public async Task<TResult> ExecuteAsync<TResult> ( DeviceMessage message, CancellationToken cancellationToken = default ) {
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource( cancellationToken );
        timeout.CancelAfter( OperationTimeout );

        var operationContext = new DeviceOperationContext( this, message );
        await context.OperationResolver.ResolveHandler( message.Operation ).HandleAsync( operationContext, timeout.Token );
        return ( TResult )operationContext.Result?.Value!;
    }

    public Task<TResult> ExecuteAsync<TResult> ( string operation, CancellationToken cancellationToken = default )
        => ExecuteAsync<TResult>( new DeviceMessage( operation ), cancellationToken );

    public Task<TResult> ExecuteAsync<TResult> ( string operation, object payload, CancellationToken cancellationToken = default )
        => ExecuteAsync<TResult>( new DeviceMessage( operation, payload ), cancellationToken );

    public async Task<DeviceMessage[]> ExecuteBatchAsync ( IEnumerable<DeviceMessage> messages,
            CancellationToken cancellationToken = default ) {
        await WaitForConnectionAsync( ConnectionTimeout, cancellationToken );
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource( cancellationToken );
        timeout.CancelAfter( OperationTimeout );

        var batch = messages.ToArray();
        foreach ( var message in batch ) {
            interceptors.ForEach( x => x( message ) );
        }

        var reply = await context.MessageService.RequestAsync( new BatchDeviceMessage( batch ), timeout.Token );
        return ( ( BatchDeviceMessage )reply ).Payload;
    }

    public IDisposable Subscribe ( Func<DeviceMessage, Task> handler, Predicate<DeviceMessage>? filter = null )
        => context.MessageService.Subscribe( m => m is DeviceMessage message && ( filter?.Invoke( message ) ?? true )
            ? handler( message )
            : Task.CompletedTask );

    public IDisposable Subscribe<T> ( Func<DeviceMessage<T>, Task> handler, Predicate<DeviceMessage<T>>? filter = null )
        => Subscribe( m => handler( ( DeviceMessage<T> )m ),
            m => m is DeviceMessage<T> typed && ( filter?.Invoke( typed ) ?? true ) );

    public IDisposable Subscribe ( string operation, Func<DeviceMessage, Task> handler, Predicate<DeviceMessage>? filter = null )
        => Subscribe( handler, m => IsOperation( m, operation ) && ( filter?.Invoke( m ) ?? true ) );

    public IDisposable Subscribe<T> ( string operation, Func<DeviceMessage<T>, Task> handler,
            Predicate<DeviceMessage>? filter = null )
        => Subscribe<T>( handler, m => IsOperation( m, operation ) && ( filter?.Invoke( m ) ?? true ) );

    /// <summary>Hands the payload of each non-fault message of the operation to the handler.</summary>
    public IDisposable Subscribe<T> ( string operation, Func<T, Task> handler, Predicate<T>? filter = null )
        => Subscribe<T>( operation, m => handler( m.Payload! ),
            m => m.IsFault is false && ( filter?.Invoke( ( ( DeviceMessage<T> )m ).Payload! ) ?? true ) );

    private static bool IsOperation ( DeviceMessage message, string operation )
        => string.Equals( message.Operation, operation, StringComparison.OrdinalIgnoreCase );

    public IDisposable WhenErrorReceived ( Func<DeviceException, Task> handler )
        => Subscribe( m => handler( m.AsDeviceException( GetErrorDescription ) ), m => m.IsFault );

    public IDisposable WhenErrorReceived ( string operation, Guid? id, Func<DeviceException, Task> handler )
        => Subscribe( operation, m => handler( m.AsDeviceException( GetErrorDescription ) ),
            m => m.IsFault && ( id is null || m.Id == id ) );

    public IDisposable WhenErrorReceived ( string operation, Func<DeviceException, Task> handler )
        => WhenErrorReceived( operation, null, handler );

    public IDisposable WhenSerializationErrorReceived ( Func<SerializationException, Task> handler )
        => Subscribe<SerializationException>( m => handler( m.Payload! ) );

    public void RegisterDisposable ( IDisposable disposable ) => disposables.Add( disposable );

    public T GetExtension<T> () where T : class => TryGetExtension<T>( out var extension ) ? extension : null!;

    public bool TryGetExtension<T> ( out T extension ) where T : class {
        extension = extensions.Values.OfType<T>().FirstOrDefault()!;
        return extension is not null;
    }

    public T AddExtension<T> ( IDeviceExtension extension ) where T : class {
        extensions.Remove( typeof( T ), out var previous );
        extensions[ typeof( T ) ] = extension;
        extension.Attach( this, context );
        return ( previous as T )!;
    }

    public void Dispose () {
        context.ConnectionEvents.Connected -= OnChannelConnected;
        context.ConnectionEvents.Disconnected -= OnChannelDisconnected;

        foreach ( var item in extensions.Values.Concat( disposables ) ) {
            item.Dispose();
        }

        context.Dispose();
        GC.SuppressFinalize( this );
    }
}
