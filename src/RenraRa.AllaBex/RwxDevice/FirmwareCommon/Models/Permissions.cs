/*
 * Combinable bit flags: Readable | Writeable gives 3, zero grants nothing.
 */
using System;

namespace RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;

[Flags]
public enum Permissions
{
    Inaccessible = 0,
    Readable = 1,
    Writeable = 2,
    Eraseable = 4
    
}
