/*
 * Event data carrying the device that a connect or disconnect notification refers to.
 */
using System;

namespace RenraRa.AllaBex.RwxDevice;

public class DeviceEventArgs : EventArgs
{
    public DeviceEventArgs(IBaseRwxDevice device)
    {
        Device = device;
    }

    public IBaseRwxDevice Device { get; }
}
