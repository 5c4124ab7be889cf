/*
 * Maps ISO currency codes to display symbols, using a table built once from the runtime's specific
 * cultures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RenraRa.AllaBex.Payments;

internal static class LocalizationHelper
{
    /// <summary>
    /// When several regions share a code, the first region's symbol wins, and lookups ignore case.
    /// </summary>
    private static readonly Dictionary<string, string> Symbols = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
        .Select(x => new RegionInfo(x.Name))
        .GroupBy(x => x.ISOCurrencySymbol)
        .OrderBy(x => x.Key)
        .ToDictionary(x => x.Key, x => x.First().CurrencySymbol, StringComparer.OrdinalIgnoreCase);

    public static string GetCurrencySymbol(string currencyCode)
    {
        // A code with no region comes back as its own symbol.
        return Symbols.TryGetValue(currencyCode, out var symbol) ? symbol : currencyCode;
    }
}
