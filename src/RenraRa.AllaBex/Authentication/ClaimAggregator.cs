/*
 * Collects extra claims for an authenticated principal from every registered claim provider and
 * caches the merged list in memory. The cache key is built from the principal's key claims.
 * Principals lacking a key claim, principals from an excluded issuer host and requests to an
 * excluded path get no claims. Calls for the same key are serialised by a per-key lock, so a
 * second concurrent request for one user finds the result the first one cached instead of calling
 * the providers again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

using RenraRa.AllaBex.Threading;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;

namespace RenraRa.AllaBex.Authentication
{
  public class ClaimAggregator : IClaimAggregator
  {
    private static readonly IEnumerable<Claim> EmptyClaims = Enumerable.Empty<Claim>();

    private readonly IEnumerable<IClaimProvider> providers;
    private readonly IMemoryCache cache;
    private readonly IHttpContextAccessor contextProvider;
    private readonly ILogger<ClaimAggregator> logger;
    private readonly AuthenticationOptions options;
    private readonly HashSet<string> keyClaims;
    private readonly HashSet<string> supressions;
    private readonly HashSet<string> supressedIssuerHosts;

    public ClaimAggregator(IEnumerable<IClaimProvider> providers, IMemoryCache cache, IOptions<AuthenticationOptions> injectedOptions, IHttpContextAccessor contextProvider, ILogger<ClaimAggregator> logger)
    {
      this.providers = providers;
      this.cache = cache;
      this.contextProvider = contextProvider;
      this.logger = logger;
      this.options = injectedOptions.Value;
      keyClaims = new HashSet<string>(options.KeyClaims);
      // Exclusion paths are stored without leading or trailing slashes and compared
      // case-insensitively, so an entry "/health/" matches a request to "/Health".
      supressions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      foreach (var uri in options.ClaimAggregationExclusions)
        supressions.Add(uri.Trim('/'));

      supressedIssuerHosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      foreach (var host in options.IssuerHostExclusions)
        supressedIssuerHosts.Add(host);
    }

    private HttpContext HttpContext => contextProvider.HttpContext;

    public async Task<IEnumerable<Claim>> GetClaimsAsync(ClaimsPrincipal principal, bool forceAggregation = false)
    {
      if (!TryGetCacheKey(principal, out var cacheKey))
        return EmptyClaims;

      if (IsIssuerExcluded(principal))
        return EmptyClaims;
      if (IsRequestedPathExcluded())
        return EmptyClaims;

      using (await KeyLock.AcquireAsync(cacheKey))
        return await GetClaimsAsync(principal, cacheKey, forceAggregation);
    }

    private bool IsIssuerExcluded(ClaimsPrincipal principal)
    {
      // More than one "iss" claim makes SingleOrDefault throw. The value must be an absolute URI
      // for the Uri constructor, and only its host is compared.
      var issuerClaim = principal.Claims.SingleOrDefault(c => c.Type.Equals("iss", StringComparison.InvariantCultureIgnoreCase));
      if (issuerClaim == null)
        return false;
      var issuerUri = new Uri(issuerClaim.Value);
      var issuerHost = issuerUri.Host;

      return supressedIssuerHosts.Contains(issuerHost);
    }

    private bool IsRequestedPathExcluded()
    {
      // With no current HttpContext the path is null and matches no exclusion.
      var path = HttpContext?.Request?.Path.ToString().Trim('/');
      return supressions.Contains(path);
    }

    private async Task<IEnumerable<Claim>> GetClaimsAsync(ClaimsPrincipal principal, string cacheKey, bool forceReload)
    {
      // forceReload skips only the cache read; a fully successful reload below still replaces the
      // cache entry.
      if (!forceReload && cache.TryGetValue(cacheKey, out IEnumerable<Claim> claims))
        return claims;

      // All providers are started before any is awaited, so they run concurrently.
      var tasks = providers.Select(p => p.GetClaimsAsync(principal)).ToArray();
      try
      {
        await Task.WhenAll(tasks);
      }
      catch (Exception exception)
      {
        // WhenAll rethrows only one of the failures. The log records it, and the loop below drops
        // every faulted or canceled provider while keeping the other providers' claims.
        logger.LogError("A claims provider failed to provide the user claims: {claimsProviderException}", exception);
      }
      var claimList = new List<Claim>();
      foreach (var task in tasks)
      {
        if (task.IsFaulted || task.IsCanceled)
          continue;

        claims = await task;
        if (claims.Any())
          claimList.AddRange(claims);
      }

      // claims missed by a failing provider are asked for again on the next request
      if (tasks.All(task => task.IsCompletedSuccessfully))
      {
        logger.LogInformation("Caching claims in memory for user: {cacheKey} with a sliding expiry of: {expiry}", cacheKey, options.ClaimCacheSlidingExpiry);
        cache.Set(cacheKey, claimList, new MemoryCacheEntryOptions { SlidingExpiration = options.ClaimCacheSlidingExpiry });
      }
      return claimList;
    }

    private bool TryGetCacheKey(ClaimsPrincipal principal, out string key)
    {
      key = null;
      // Values come in the principal's claim order, not the configured order. For key claim types
      // sub and tid with values a and b, the key is "a-b".
      var keyClaimValues = principal.Claims.Where(c => keyClaims.Contains(c.Type))
                                           .Where(c => !string.IsNullOrWhiteSpace(c.Value))
                                           .Select(c => c.Value);
      // Blank values are filtered out first, so a blank key claim makes the count fall short and
      // no key is produced.
      if (keyClaimValues.Count() < keyClaims.Count)
        return false;

      key = string.Join("-", keyClaimValues);
      return true;
    }
  }
}
