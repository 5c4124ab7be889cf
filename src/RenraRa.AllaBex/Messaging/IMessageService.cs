namespace RenraRa.AllaBex.Messaging;

public interface IMessageService {
    Task SendAsync ( Message message, CancellationToken cancellationToken = default );

    /// <summary>Sends a request and waits for the reply with the same id.</summary>
    Task<Message> RequestAsync ( Message request, CancellationToken cancellationToken = default );

    /// <summary>Hands every received message to the handler until the subscription is disposed.</summary>
    IDisposable Subscribe ( Func<Message, Task> handler );
}
