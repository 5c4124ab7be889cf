/*
 * Shortcuts for reading claim values from a principal. They search across all its identities and
 * match claim types exactly and case-sensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace RenraRa.AllaBex.Authentication
{
  public static class ClaimsPrincipalExtensions
  {
    /// <summary>
    /// When several claims share the type the first one wins; defaultValue is returned only when
    /// none exists.
    /// </summary>
    public static string GetClaim(this ClaimsPrincipal principal, string claimType, string defaultValue = null) =>
      principal.GetClaims(claimType).FirstOrDefault()
      ?? defaultValue;

    public static IEnumerable<string> GetClaims(this ClaimsPrincipal principal, string claimType) =>
      principal.Claims
               .Where(c => c.Type == claimType)
               .Select(c => c.Value);

    public static string Email(this ClaimsPrincipal principal) =>
      principal.GetClaim(ClaimTypes.Email);

    public static string FirstName(this ClaimsPrincipal principal) =>
      principal.GetClaim(ClaimTypes.GivenName);

    public static string LastName(this ClaimsPrincipal principal) =>
      principal.GetClaim(ClaimTypes.Surname);

    /// <summary>
    /// Sid is tried first, and the registration code maps the token's "oid" claim to Sid.
    /// </summary>
    public static string UserId(this ClaimsPrincipal principal) =>
      principal.GetClaim(ClaimTypes.Sid)
      ?? principal.GetClaim(ClaimTypes.NameIdentifier);

    /// <summary>
    /// Returns Guid.Empty when the user id is missing or is not a GUID.
    /// </summary>
    public static Guid ObjectId(this ClaimsPrincipal principal) =>
      Guid.TryParse(principal.UserId(), out var objectId) ? objectId : Guid.Empty;

    public static string FullName(this ClaimsPrincipal principal)
    {
      var fullName = principal.GetClaim(ClaimTypes.Name);
      if (fullName == null)
      {
        var givenName = principal.GetClaim(ClaimTypes.GivenName) ?? "";
        var surname = principal.GetClaim(ClaimTypes.Surname) ?? "";
        // With only a given name "Ann" the result is "Ann". With neither part the result is an
        // empty string, not null.
        fullName = $"{givenName} {surname}".Trim();
      }
      return fullName;
    }

    /// <summary>
    /// HasClaim needs both the type and the value to match.
    /// </summary>
    public static bool IsAdminPortalUser(this ClaimsPrincipal principal) => principal.HasClaim("http://schemas.renrara.com/ws/2019/06/identity/claims/permission", "adminPortalUser");

    public static bool IsCustomerPortalUser(this ClaimsPrincipal principal) => principal.HasClaim("http://schemas.renrara.com/ws/2019/06/identity/claims/permission", "customerPortalUser");
  }
}
