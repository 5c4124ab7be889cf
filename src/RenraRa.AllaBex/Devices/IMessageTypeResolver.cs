/*
 * Maps an operation name to the message type used to deserialize it.
 */
namespace RenraRa.AllaBex.Devices;

public interface IMessageTypeResolver
{
    Type ResolveMessageType(string operation);
}
