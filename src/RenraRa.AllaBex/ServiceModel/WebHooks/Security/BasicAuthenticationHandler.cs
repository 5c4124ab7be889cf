/*
 * Basic scheme that decodes base64 "user:password" from the header parameter, looks the user up in
 * the credential store and compares the password with the stored data in fixed time. An unknown
 * user or a wrong password returns null (no result); a malformed value throws, which the base
 * turns into a failure.
 */
using System;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Security
{
    public class BasicAuthenticationHandler : AuthenticationHandler
    {
        public BasicAuthenticationHandler(ICredentialStore credentialStore)
            : base(credentialStore)
        {

        }

        protected override async Task<System.Security.Principal.IIdentity> AuthenticateAsync(string authorization)
        {
            if (!AuthenticationHeaderValue.TryParse(authorization, out var headerValue))
            {
                throw new AuthenticationException("Unauthorized");
            }

            var parts = Convert.FromBase64String(headerValue.Parameter);
            // Splitting into at most two parts keeps colons in the password: "bob:a:b" gives "bob"
            // and "a:b". With no colon only one part exists, and reading index 1 throws.
            var credentialValues = Encoding.UTF8.GetString(parts).Split(':', 2);
            var username = credentialValues[0];
            var password = credentialValues[1];
            var credential = await CredentialStore.GetCredentialAsync(username);
            if (credential == null)
            {
                return null;
            }

            // The store hands back Data already decrypted, so this is the clear password.
            var savedPassword = Encoding.UTF8.GetString(credential.Data);
            // FixedTimeEquals makes the comparison time independent of where the bytes first
            // differ.
            if (!CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(password), Encoding.UTF8.GetBytes(savedPassword)))
            {
                return null;
            }

            var claims = new[] { new Claim(ClaimTypes.Name, credential.Id) };
            return new ClaimsIdentity(claims, Scheme.Name);
        }
    }
}
