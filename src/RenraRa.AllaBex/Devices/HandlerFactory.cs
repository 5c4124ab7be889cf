/*
 * Delegate that builds an operation handler for a given handler type.
 */
namespace RenraRa.AllaBex.Devices;

public delegate IDeviceOperationHandler HandlerFactory(Type handlerType);
