/*
 * Plain issuer, type and value triple used to build claims and to carry them between services.
 */
namespace RenraRa.AllaBex.Authentication
{
  public class ClaimSlim
  {
    public string Issuer { get; set; }
    public string Type { get; set; }
    public string Value { get; set; }
  }
}
