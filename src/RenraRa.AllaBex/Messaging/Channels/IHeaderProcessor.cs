namespace RenraRa.AllaBex.Messaging.Channels;

/// <summary>Builds and reads the frame header that precedes each message on a stream channel.</summary>
public interface IHeaderProcessor {
    int HeaderLength { get; }

    byte[] GenerateHeader ( byte[] message, int flags = 0 );

    bool TryGetMessageLength ( byte[] header, out int length );
}
