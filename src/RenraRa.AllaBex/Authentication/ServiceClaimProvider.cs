/*
 * Fetches claims for the current request from a remote claim service. It calls the service with
 * the incoming request headers and maps each returned ClaimSlim to a Claim, keeping its issuer.
 * Failures are logged and rethrown, so the aggregator sees a faulted task, drops this provider's
 * claims and skips caching.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

using RenraRa.AllaBex.ServiceModel.ServiceClient;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace RenraRa.AllaBex.Authentication
{
  internal class ServiceClaimProvider : ClaimProvider
  {
    private readonly IServiceClientFactory clientFactory;
    private readonly ClaimIssuerEndpoint issuer;
    private readonly ILogger<ServiceClaimProvider> logger;

    public ServiceClaimProvider(
      IServiceClientFactory clientFactory,
      IHttpContextAccessor contextAccessor,
      ClaimIssuerEndpoint issuer,
      IOptions<AuthenticationOptions> options,
      ILogger<ServiceClaimProvider> logger)
        : base(contextAccessor)
    {
      this.clientFactory = clientFactory;
      this.issuer = issuer;
      this.logger = logger;
    }

    public override async Task<IEnumerable<Claim>> GetClaimsAsync(ClaimsPrincipal principal)
    {
      try
      {
        var client = clientFactory.Create(issuer.Name, HttpContext.Request.Headers);
        var result = await client.GetAsync<IEnumerable<ClaimSlim>>(issuer.Path);
        // Select is lazy, so the mapping runs when the caller enumerates the result. A null result
        // throws here and is logged like any other failure.
        return result.Select(c => new Claim(c.Type, c.Value, null, c.Issuer));
      }
      catch (System.Exception exception)
      {
        logger.LogCritical(exception, "{serviceName} failed to provide claims", issuer.Name);
        throw;
      }
    }
  }
}
