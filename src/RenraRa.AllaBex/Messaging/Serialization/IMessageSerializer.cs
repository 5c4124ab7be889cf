namespace RenraRa.AllaBex.Messaging.Serialization;

/// <summary>Turns a message into the bytes of one frame and back.</summary>
public interface IMessageSerializer {
    byte[] Serialize ( Message message );

    Message Deserialize ( byte[] data );
}
