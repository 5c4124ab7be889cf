/*
 * Convenience overloads that turn arbitrary values into string claims on an IClaimBuilder.
 */
using System;
using System.Collections.Generic;

namespace RenraRa.AllaBex.Authentication
{
  public static class ClaimBuilderExtensions
  {
    /// <summary>
    /// value must not be null, since ToString is called on it.
    /// </summary>
    public static IClaimBuilder Add(this IClaimBuilder claims, string type, object value) =>
      claims.Add(type, value.ToString());

    /// <summary>
    /// Adds one claim of the given type per item, in sequence order.
    /// </summary>
    public static IClaimBuilder AddRange<T>(this IClaimBuilder claims, IEnumerable<T> sequence, string type, Func<T, object> valueSelector)
    {
      foreach (var item in sequence)
      {
        var value = valueSelector(item);
        claims.Add(type, value);
      }
      return claims;
    }
  }
}
