/*
 * Adds handler lookup by operation name to registration and type resolution.
 */
namespace RenraRa.AllaBex.Devices;

public interface IOperationResolver : IOperationRegistry, IMessageTypeResolver
{
    IDeviceOperationHandler ResolveHandler(string operation);
}
