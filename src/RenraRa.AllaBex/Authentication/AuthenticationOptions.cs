using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace RenraRa.AllaBex.Authentication
{
  public class AuthenticationOptions
  {
    public Dictionary<string, string> TokenSources { get; set; }

    // the audience (application) that the tokens are issued for
    public string Audience { get; set; }

    public IEnumerable<ClaimIssuerEndpoint> ClaimIssuers { get; set; }

    // the token issuer and subject key a user's aggregated claims in the cache
    public IEnumerable<string> KeyClaims { get; set; } = new[] { "iss", ClaimTypes.NameIdentifier };

    public IEnumerable<string> ClaimAggregationExclusions { get; set; } = new string[0];

    public IEnumerable<string> IssuerHostExclusions { get; set; } = new string[0];

    public TimeSpan ClaimCacheSlidingExpiry { get; set; } = TimeSpan.FromMinutes(10);
  }
}
