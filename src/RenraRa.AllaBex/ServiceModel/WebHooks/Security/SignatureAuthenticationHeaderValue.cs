/*
 * Parses and formats Authorization values of the form Signature keyId="…", algorithm="…",
 * headers="…", signature="…". Parse finds name="value" pairs with a regex, keeps the four known
 * names and ignores the others; ToString writes them back in a fixed order. Implicit conversions
 * to and from string go through ToString and Parse.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Security
{
    public class SignatureAuthenticationHeaderValue : ICloneable
    {
        public const string Scheme = "Signature";
        public const string RequestTarget = "(request-target)";

        /// <summary>
        /// Each match is an optional leading word plus whitespace, then name="value". A value
        /// cannot contain a comma, and the leading word is consumed but never read.
        /// </summary>
        private static readonly Regex ParseRegex =
            new Regex(@"(?<scheme>[\w]+\s+)?(?<name>[^=]+)\s?=\s?""(?<value>[^,]+)"",?\s?", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private SignatureAuthenticationHeaderValue() { }

        public SignatureAuthenticationHeaderValue(string keyId, string algorithm, IEnumerable<string> headers, byte[] signature)
        {
            KeyId = keyId;
            Algorithm = algorithm;
            Headers = headers;
            Signature = signature;
        }

        public string KeyId { get; private set; }
        public string Algorithm { get; private set; }
        public IEnumerable<string> Headers { get; private set; }
        public byte[] Signature { get; private set; }

        public static SignatureAuthenticationHeaderValue Parse(string input)
        {
            var matches = ParseRegex.Matches(input);
            if (matches.Count == 0)
            {
                // With no pairs the result is null, which TryParse reports as false; fields absent
                // from the input stay null.
                return null;
            }

            var result = new SignatureAuthenticationHeaderValue();
            foreach(Match match in matches)
            {
                string name = match.Groups["name"].Value.ToLowerInvariant();
                string value = match.Groups["value"].Value;
                switch(name)
                {
                    case "keyid":
                        result.KeyId = value;
                        break;
                    case "algorithm":
                        result.Algorithm = value;
                        break;
                    case "headers":
                        // "(request-target)  host date" gives three entries, since empty pieces
                        // are dropped; the case is kept as sent.
                        result.Headers = value.Split(' ').Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToArray();
                        break;
                    case "signature":
                        // Invalid base64 throws here, which TryParse turns into false.
                        result.Signature = Convert.FromBase64String(value);
                        break;
                }
            }

            return result;
        }

        public static bool TryParse(string input, out SignatureAuthenticationHeaderValue result)
        {
            try
            {
                result = Parse(input);
                return result != null;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Needs Headers and Signature to be non-null; header names are written lowercased and
        /// separated by spaces.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var header in Headers)
            {
                sb.Append(header.ToLowerInvariant()).Append(" ");
            }
            return $"{Scheme} keyId=\"{KeyId}\", algorithm=\"{Algorithm}\", headers=\"{sb.ToString().Trim()}\", signature=\"{Convert.ToBase64String(Signature)}\"";
        }

        /// <summary>
        /// Copies the arrays so the clone shares no mutable state with the original.
        /// </summary>
        object ICloneable.Clone()
        {
            return new SignatureAuthenticationHeaderValue
            {
                KeyId = KeyId,
                Algorithm = Algorithm,
                Headers = Headers.ToArray(),
                Signature = Signature.ToArray()
            };
        }

        public static implicit operator string(SignatureAuthenticationHeaderValue value)
        {
            if (value == null)
            {
                return null;
            }

            return value.ToString();
        }

        /// <summary>
        /// Uses Parse, so bad base64 throws here instead of yielding null.
        /// </summary>
        public static implicit operator SignatureAuthenticationHeaderValue(string value)
        {
            return Parse(value);
        }
    }
}
