/*
 * Registration request body; callers must set SerialNo, since `null!` only silences the nullable
 * warning.
 */
namespace RenraRa.AllaBex.MyKeysProApiServiceClient.Models.CustomerService;

public class DeviceReg
{
    public Guid BranchId { get; set; }
    public Guid ProductTypeId { get; set; }
    public string SerialNo { get; set; } = null!;
}
