// Stand-in for the product's sign-in service (the JWT bearer token authority): a small ASP.NET app on
// 127.0.0.1 that publishes its signing key the way an OpenID Connect authority does (discovery document
// and JWKS, read without a token) and signs the tokens it issues with that key.
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace RenraRa.AllaBex.Stubs
{
    public sealed class TokenAuthority : IAsyncDisposable
    {
        private readonly WebApplication app;
        private readonly RsaSecurityKey key = new RsaSecurityKey(RSA.Create(2048)) { KeyId = Guid.NewGuid().ToString("N") };

        private TokenAuthority(string url)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            app = builder.Build();
            app.MapGet("/.well-known/openid-configuration", () => new
            {
                issuer = Url,
                jwks_uri = $"{Url}/.well-known/jwks"
            });
            app.MapGet("/.well-known/jwks", () =>
            {
                var parameters = key.Rsa.ExportParameters(false);
                return new
                {
                    keys = new[]
                    {
                        new { kty = "RSA", use = "sig", kid = key.KeyId, n = Base64UrlEncoder.Encode(parameters.Modulus), e = Base64UrlEncoder.Encode(parameters.Exponent) }
                    }
                };
            });
        }

        public string Url => app.Urls.First();

        public static async Task<TokenAuthority> StartAsync(string url = "http://127.0.0.1:0")
        {
            var authority = new TokenAuthority(url);
            await authority.app.StartAsync();
            return authority;
        }

        /// <summary>A token with the given claims, valid for the hour before <paramref name="expires"/>.</summary>
        public string Issue(IDictionary<string, object> claims, DateTime expires) =>
            new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Issuer = Url,
                Claims = claims,
                IssuedAt = expires.AddHours(-1),
                NotBefore = expires.AddHours(-1),
                Expires = expires,
                SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.RsaSha256)
            });

        public async ValueTask DisposeAsync()
        {
            await app.DisposeAsync();
            key.Rsa.Dispose();
        }
    }
}
