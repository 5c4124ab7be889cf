/*
 * Result filter that runs before the action result executes. It marks the request with
 * Cache-Control no-cache and reaggregates the current user's claims with the cache read bypassed,
 * so a successful run replaces the cached entry.
 */
using System.Threading.Tasks;

using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;

namespace RenraRa.AllaBex.Authentication
{
  internal class ClaimInvalidationFilter : IAsyncResultFilter
  {
    private readonly IClaimAggregator claimAggregator;

    public ClaimInvalidationFilter(IClaimAggregator claimAggregator)
    {
      this.claimAggregator = claimAggregator;
    }

    public async Task OnResultExecutionAsync(ResultExecutingContext context, ResultExecutionDelegate next)
    {
      context.HttpContext.Request.Headers[HeaderNames.CacheControl] = new StringValues("no-cache");
      await claimAggregator.GetClaimsAsync(context.HttpContext.User, true);
      await next();
    }
  }
}
