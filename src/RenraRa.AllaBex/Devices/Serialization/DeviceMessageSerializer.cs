/*
 * Converts messages to UTF-8 JSON frames and back. When the header processor's length is non-zero,
 * Serialize prepends a header whose first byte carries the message flags in its top two bits, then
 * recomputes the checksum. Deserialize skips the header and reads the flags from the same bits. It
 * turns each JSON object into the DeviceMessage type that the type resolver picks from its
 * Operation, and turns an array into a BatchDeviceMessage. Parse failures come back as a message
 * carrying a SerializationException rather than as a thrown exception.
 */
using RenraRa.AllaBex.Devices.Infrastructure;
using RenraRa.AllaBex.Messaging;
using RenraRa.AllaBex.Messaging.Channels;
using RenraRa.AllaBex.Messaging.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenraRa.AllaBex.Devices.Serialization;

public class DeviceMessageSerializer : IMessageSerializer
{
    private readonly JsonSerializerSettings settings;
    private readonly IMessageTypeResolver typeResolver;
    private readonly IHeaderProcessor headerProcessor;
    private readonly JsonSerializer serializer;

    public DeviceMessageSerializer(
        IMessageTypeResolver typeResolver,
        DeviceMessageContractResolver contractResolver,
        IHeaderProcessor headerProcessor)
    {
        this.typeResolver = typeResolver;
        this.headerProcessor = headerProcessor;

        // No type names are written, so the reader depends on the Operation field and the type
        // resolver to choose the target type; null properties are omitted.
        settings = new JsonSerializerSettings()
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None,
            Formatting = Formatting.None,
            ContractResolver = contractResolver
        };

        // Built from the same settings and used by ConvertToMessage, so reading uses the same
        // contract resolver as writing.
        this.serializer = JsonSerializer.Create(settings);
    }

    public byte[] Serialize(Message message)
    {
        // A batch is written as its Payload alone rather than as the wrapper object.
        object? data = message is BatchDeviceMessage batch ? batch.Payload : message;
        string json = JsonConvert.SerializeObject(data, settings);
        byte[] payload = System.Text.Encoding.UTF8.GetBytes(json);

        if (headerProcessor.HeaderLength > 0)
        {
            // Flags come only from a DeviceMessage and are otherwise 0. They replace the top two
            // bits of the id byte; for example, Fault (64) with id 5 gives a first byte of 69.
            // Because byte 0 changes, the checksum has to be recomputed.
            var flags = (int?)(message as DeviceMessage)?.Flags ?? 0;
            var header = headerProcessor.GenerateHeader(payload, 0);
            var result = new byte[header.Length + payload.Length];

            // bit 7 indicates device initiated message
            // bit 6 indicates error message
            header[0] = (byte)((flags & 0b1100_0000) | (header[0] & 0b0011_1111));

            // update checksum, since flags changed
            header[4] = CommonHeaderProcessor.Checksum(header);

            Array.Copy(header, result, header.Length);
            Array.Copy(payload, 0, result, header.Length, payload.Length);

            return result;
        }

        // Without a header, the frame is just the JSON bytes.
        return payload;
    }

    public Message Deserialize(byte[] data)
    {
        var span = new Span<byte>(data);
        // data must be at least HeaderLength bytes long; this slice sits outside the try, so a
        // shorter array throws here instead of yielding a serialization-error message.
        Span<byte> payload = span[headerProcessor.HeaderLength..];
        int flags = 0;

        if (headerProcessor.HeaderLength > 0)
        {
            // Keeps only the two flag bits and drops the id bits.
            flags = span[0] & 0b1100_0000;
        }

        string json = System.Text.Encoding.UTF8.GetString(payload);
        try
        {
            // Parsed without a target type so the JSON shape decides the path: an object gives one
            // message, an array gives a batch.
            object? obj = JsonConvert.DeserializeObject(json);
            if (obj is JObject jObject)
            {
                return ConvertToMessage(jObject, flags);
            }

            if (obj is JArray jArray)
            {
                // Every element of the batch receives the same flags from the single frame header.
                return new BatchDeviceMessage(jArray.Cast<JObject>().Select(o => ConvertToMessage(o, flags)));
            }

            // JSON null or a scalar value reaches this throw and is then wrapped by the catch
            // below like any other failure.
            throw new System.Runtime.Serialization.SerializationException("Invalid or malformed message received.");
        }
        catch (Exception ex)
        {
            // The cause and the raw payload bytes are wrapped together and returned as a message
            // with operation "SerializationException" instead of being rethrown.
            var serializationException = SerializationExceptionHelper.Wrap(ex, payload.ToArray());
            return new DeviceMessage<System.Runtime.Serialization.SerializationException>("SerializationException", serializationException);
        }
    }

    private DeviceMessage ConvertToMessage(JObject obj, int flags)
    {
        // The lookup is case-insensitive through the extension below; a missing Operation passes
        // null to the resolver.
        string? operation = obj.GetValueOrDefault<string?>("Operation");
        Type messageType = typeResolver.ResolveMessageType(operation!);

        // Supplies Guid.Empty when the JSON has no Id, before binding to the message type.
        if (!obj.ContainsKey("Id"))
        {
            obj["Id"] = Guid.Empty;
        }

        // The cast requires the resolved type to derive from DeviceMessage.
        var msg = (DeviceMessage)obj.ToObject(messageType, serializer)!;
        // These are set after binding, so they overwrite any bound values. Flags always come from
        // the header, and Code and Severity become 0 when absent or not convertible.
        msg.Flags = (MessageFlags)flags;
        msg.Code = obj.GetValueOrDefault<int>("Code");
        msg.Severity = obj.GetValueOrDefault<int>("Severity");

        return msg;
    }
}

/// <summary>
/// Case-insensitive property reads that report failure instead of throwing.
/// </summary>
public static class JObjectExtensions
{
    /// <summary>
    /// A missing property or a value that cannot convert to T returns false and leaves value at its
    /// default; for example, reading Code "abc" as int fails this way.
    /// </summary>
    public static bool TryGetValue<T>(this JObject obj, string propertyName, out T? value)
    {
        value = default(T);

        if (!obj.TryGetValue(propertyName, StringComparison.OrdinalIgnoreCase, out JToken? token))
        {
            return false;
        }

        try
        {
            value = token.Value<T>();
            return true;
        }
        catch
        {
            // failed/conversion and so on
            return false;
        }
    }

    /// <summary>
    /// Falls back to defaultValue in both failure cases of TryGetValue.
    /// </summary>
    public static T? GetValueOrDefault<T>(this JObject obj, string propertyName, T? defaultValue = default)
    {
        return obj.TryGetValue(propertyName, out T? value) ? value : defaultValue;
    }
}
