using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.Authentication
{
  public interface IClaimProvider
  {
    Task<IEnumerable<Claim>> GetClaimsAsync(ClaimsPrincipal principal);
  }
}
