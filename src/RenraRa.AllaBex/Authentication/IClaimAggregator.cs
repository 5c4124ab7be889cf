using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.Authentication
{
  public interface IClaimAggregator
  {
    Task<IEnumerable<Claim>> GetClaimsAsync(ClaimsPrincipal principal, bool forceAggregation);
  }
}
