/*
 * Messaging surface of a device. Callers subscribe async handlers to incoming messages, optionally
 * narrowed by operation, payload type and a filter predicate. They send messages either without a
 * result or as requests that await a typed result or an array of batch responses.
 */
namespace RenraRa.AllaBex.Devices;

public interface IDeviceMessenger
{
    TimeSpan OperationTimeout { get; set; }

    IDisposable Subscribe(Func<DeviceMessage, Task> handler, Predicate<DeviceMessage> filter = null);

    IDisposable Subscribe<T>(Func<DeviceMessage<T>, Task> handler, Predicate<DeviceMessage<T>> filter = null);

    IDisposable Subscribe(string operation, Func<DeviceMessage, Task> handler, Predicate<DeviceMessage> filter = null);

    /// <summary>
    /// The handler receives a typed DeviceMessage&lt;T&gt;, but the filter is tested against the
    /// untyped DeviceMessage.
    /// </summary>
    IDisposable Subscribe<T>(string operation, Func<DeviceMessage<T>, Task> handler, Predicate<DeviceMessage> filter = null);

    /// <summary>
    /// Unlike the overloads above, this handler and its filter receive the payload of type T
    /// directly rather than a message wrapper.
    /// </summary>
    IDisposable Subscribe<T>(string operation, Func<T, Task> handler, Predicate<T> filter = null);

    Task SendAsync(DeviceMessage message, CancellationToken cancellationToken = default);

    Task<TResult> ExecuteAsync<TResult>(DeviceMessage message, CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes a batch of messages.
    /// </summary>
    /// <param name="messages">The batch messages.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Array of responses per request.</returns>
    Task<DeviceMessage[]> ExecuteBatchAsync(IEnumerable<DeviceMessage> messages, CancellationToken cancellationToken = default);
}
