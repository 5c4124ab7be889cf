using System.Text.RegularExpressions;

namespace RenraRa.AllaBex.Common.Extensions
{
    public static class StringExtensionMethods
    {
        /// <summary>
        /// Parse string from PascalCase to space separated one e.g. "SimpleText" => "Simple Text"
        /// </summary>
        public static string PascalToSpaceSeparated(this string val)
        {
            // Only a lowercase letter followed by an uppercase one splits, so "XMLFile" stays
            // whole. A null val throws.
            var result = Regex.Replace(
                val, "[a-z][A-Z]",
                m => $"{m.Value[0]} {m.Value[1]}");
            return result;
        }
    }
}
