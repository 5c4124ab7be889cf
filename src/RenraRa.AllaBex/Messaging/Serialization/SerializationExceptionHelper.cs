using System.Runtime.Serialization;

namespace RenraRa.AllaBex.Messaging.Serialization;

public static class SerializationExceptionHelper {
    /// <summary>Wraps an error met while reading a payload; the payload is kept in <c>Data["Payload"]</c>.</summary>
    public static SerializationException Wrap ( Exception exception, byte[] payload ) {
        var result = new SerializationException( exception.Message, exception );
        result.Data[ "Payload" ] = payload;
        return result;
    }
}
