/*
 * Holds a branch's identifier and optional name from the branch listing.
 */
namespace RenraRa.AllaBex.MyKeysProApiServiceClient.Models.CustomerService;

public class BranchBasicInfo
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
}
