/*
 * Device factory that always builds a CoreDevice from the given context. It passes the channel
 * factories and the operation resolver to the base factory unchanged.
 */
using RenraRa.AllaBex.Devices;
using System.Collections.Generic;

namespace RenraRa.AllaBex.RwxDevice;

public class RwxDeviceFactory : DeviceFactory<CoreDevice>
{
    public RwxDeviceFactory(IEnumerable<IChannelFactory> channelFactories, IOperationResolver operationResolver) : base(channelFactories, operationResolver)
    {
    }

    protected override CoreDevice CreateDevice(DeviceContext context)
    {
        return new CoreDevice(context);
    }
}
