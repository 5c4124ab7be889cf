/*
 * Base for claim providers, giving subclasses the current HttpContext and an issuer URI built from
 * the request's scheme, host and port.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;

namespace RenraRa.AllaBex.Authentication
{
  public abstract class ClaimProvider : IClaimProvider
  {
    /// <summary>
    /// Computed on first read and then kept, so the request seen first fixes the issuer for this
    /// instance's lifetime.
    /// </summary>
    private string issuer;

    private readonly IHttpContextAccessor contextAccessor;

    protected ClaimProvider(IHttpContextAccessor contextAccessor)
    {
      this.contextAccessor = contextAccessor;
    }

    protected HttpContext HttpContext => contextAccessor.HttpContext;

    protected string Issuer
    {
      get
      {
        // Concurrent first reads may each build a URI; Exchange keeps whichever write lands last.
        if (issuer == null)
          Interlocked.Exchange(ref issuer, GetIssuerUri());
        return issuer;
      }
    }

    public abstract Task<IEnumerable<Claim>> GetClaimsAsync(ClaimsPrincipal principal);

    protected virtual string GetIssuerUri() => new UriBuilder {
      Scheme = HttpContext.Request.Scheme,
      Host = HttpContext.Request.Host.Host,
      Port = HttpContext.Request.Host.Port ?? -1
    }.Uri.ToString();
  }
}
