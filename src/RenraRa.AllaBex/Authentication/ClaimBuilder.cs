/*
 * Accumulates claims stamped with an issuer URI taken from the current request's scheme, host and
 * port.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;

namespace RenraRa.AllaBex.Authentication
{
  public class ClaimBuilder : IClaimBuilder
  {
    private readonly List<ClaimSlim> claims;

    public ClaimBuilder(IHttpContextAccessor contextProvider)
    {
      claims = new List<ClaimSlim>();
      var request = contextProvider.HttpContext.Request;
      // A request must be present when the builder is created. A missing port becomes -1, which
      // leaves the port out of the URI.
      Issuer = new UriBuilder{
        Scheme = request.Scheme,
        Host = request.Host.Host,
        Port = request.Host.Port ?? -1
      }.Uri.ToString();
    }

    public string Issuer { get; set; }

    public IClaimBuilder Add(string type, string value)
    {
      // Each claim copies the Issuer in effect when Add runs, so changing Issuer later affects
      // only claims added after that.
      var claim = new ClaimSlim
      {
        Issuer = Issuer,
        Type = type,
        Value = value
      };
      claims.Add(claim);
      return this;
    }

    /// <summary>
    /// Returns the builder's own list, not a copy.
    /// </summary>
    public IEnumerable<ClaimSlim> Build() => claims;
  }
}
