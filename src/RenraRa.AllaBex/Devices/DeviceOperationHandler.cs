/*
 * Runs one request and waits for its outcome. It subscribes to replies and errors for the
 * operation, sends the request, then awaits a completion source. The first reply, error, send
 * failure or cancellation settles that source. The subscriptions are set up before the send and
 * stay active until the method returns.
 */
namespace RenraRa.AllaBex.Devices;

public class DeviceOperationHandler<TResult> : IDeviceOperationHandler {
    async Task IDeviceOperationHandler.HandleAsync ( DeviceOperationContext context,
            CancellationToken cancellationToken ) {

        var completionSource = new TaskCompletionSource<TResult?>();
        using var ctr = cancellationToken.Register( () => completionSource.TrySetCanceled() );

        var device = context.Device;
        var message = context.Message;
        var messenger = device.GetMessenger()!;

        // message handler
        Task OnResponse ( DeviceMessage<TResult?> m ) {

            // A reply is accepted when the request has no id, when the ids match, or when the
            // device sent it unprompted.
            if ( message.Id != Guid.Empty && m.Id != message.Id && m.IsDeviceInitiated is false ) {
                return Task.CompletedTask;
            }

            context.SetResult( m.Payload );
            completionSource.TrySetResult( m.Payload );
            return Task.CompletedTask;
        }

        // Fault messages are filtered out here; they surface only through the error handler.
        using var messageHandler = messenger.Subscribe<TResult>(
            message.Operation, OnResponse, m => m is { IsFault: false } );

        // error handler
        Task OnError ( DeviceException ex ) {
            completionSource.TrySetException( ex );
            return Task.CompletedTask;
        }

        // Devices without IDeviceErrorReceiver give a null subscription, which the using statement
        // accepts.
        using var errorHandler = ( device as IDeviceErrorReceiver )?.WhenErrorReceived( message.Operation,
            message.Id, OnError );

        // wait for completion
        try {
            await SendRequestAsync( device, message, cancellationToken );
        } catch ( Exception ex ) {
            // A failed send faults the awaited task, so it surfaces in the same way as a device
            // error.
            completionSource.TrySetException( ex );
        }

        await completionSource.Task;
    }

    protected virtual Task SendRequestAsync ( IDevice device, DeviceMessage message,
            CancellationToken cancellationToken )
        => device.GetMessenger()!.SendAsync( message, cancellationToken );
}
