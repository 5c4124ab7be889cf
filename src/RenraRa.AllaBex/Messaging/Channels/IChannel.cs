namespace RenraRa.AllaBex.Messaging.Channels;

/// <summary>A link to a device that carries whole messages.</summary>
public interface IChannel {
    bool IsOpen { get; }

    void Open ();

    Task SendAsync ( Message message, CancellationToken cancellationToken = default );

    event EventHandler<Message> MessageReceived;
}
