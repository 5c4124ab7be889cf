using System.ComponentModel;

namespace RenraRa.AllaBex.RWDeviceService.DomainModels.Billing
{
    public enum Operation
    {
        [Description("Cloning")]
        Cloning = 1,
        [Description("Generation")]
        Generation = 2
    }
}
