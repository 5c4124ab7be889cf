namespace RenraRa.AllaBex.RWDeviceService.DomainModels.Device;

public enum ProductLifetime
{
    Assembled = 4096,
    Tested = 8192,
    Provisioned = 12288,
    Closed = 16384,
    Active = 20480,
    Disabled = 65535
}
