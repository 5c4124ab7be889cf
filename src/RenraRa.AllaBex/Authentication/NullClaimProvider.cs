/*
 * Provider that always yields no claims. It is registered unconditionally, so the aggregator has
 * at least one provider even when no claim issuers are configured.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.Authentication
{
  internal class NullClaimProvider : IClaimProvider
  {
    private static readonly IEnumerable<Claim> claims = Enumerable.Empty<Claim>();

    public Task<IEnumerable<Claim>> GetClaimsAsync(ClaimsPrincipal principal) => Task.FromResult(claims);
  }
}
