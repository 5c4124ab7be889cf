namespace RenraRa.AllaBex.Authentication
{
  public interface IClaimBuilder
  {
    IClaimBuilder Add(string type, string value);
  }
}
