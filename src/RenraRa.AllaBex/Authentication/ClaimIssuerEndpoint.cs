/*
 * Names a claim service and the path that ServiceClaimProvider requests from it.
 */
namespace RenraRa.AllaBex.Authentication
{
  public class ClaimIssuerEndpoint
  {
    public string Name { get; set; }
    public string Path { get; set; }
  }
}
