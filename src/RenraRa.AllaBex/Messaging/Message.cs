namespace RenraRa.AllaBex.Messaging;

/// <summary>A message exchanged over a channel: a payload with an identifier and local properties.</summary>
public class Message {
    public Message ( object? payload, Guid? id = null ) {
        Payload = payload;
        Id = id ?? Guid.NewGuid();
    }

    public Guid Id { get; }

    public object? Payload { get; }

    /// <summary>Local properties of the message; they are not sent.</summary>
    public Dictionary<string, string> Properties { get; } = new();
}
