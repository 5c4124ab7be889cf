/*
 * On successful JWT validation, merges the aggregator's claims into the principal's identity. A
 * request whose Cache-Control header is exactly "no-cache" forces fresh aggregation instead of a
 * cache read.
 */
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Net.Http.Headers;

namespace RenraRa.AllaBex.Authentication
{
  internal class ClaimInjector : ITokenValidatedEventHandler
  {
    private readonly IClaimAggregator aggregator;

    public ClaimInjector(IClaimAggregator aggregator)
    {
      this.aggregator = aggregator;
    }

    async Task ITokenValidatedEventHandler.OnTokenValidated(TokenValidatedContext context)
    {
      var headers = context.HttpContext.Request.Headers;
      // Only the single value "no-cache" matches; combined directives such as "no-cache, no-store"
      // do not.
      var ignoreCache = headers[HeaderNames.CacheControl] == "no-cache";
      if (await aggregator.GetClaimsAsync(context.Principal, ignoreCache) is var claims
       && claims.Any())
      {
        var user = context.Principal.Identity as ClaimsIdentity;
        user.AddClaims(claims);
      }
    }
  }
}
