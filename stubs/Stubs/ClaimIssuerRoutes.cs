// Stand-in for the product's claim issuer service: answers the caller's aggregated claims (ClaimSlim
// lists) for the subject of the caller's token; the EULA acceptances are kept in memory.
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.JsonWebTokens;
using RenraRa.AllaBex.Authentication;

namespace RenraRa.AllaBex.Stubs
{
    public static class ClaimIssuerRoutes
    {
        public const string AcceptedEula = "http://schemas.renrara.com/ws/2019/06/identity/claims/accepted-eula";

        public static void MapClaimIssuer(this WebApplication app)
        {
            var acceptances = new ConcurrentDictionary<string, DateTime>();

            app.MapGet("/api/claims", (HttpRequest request) => new[]
            {
                new ClaimSlim
                {
                    Issuer = $"{request.Scheme}://{request.Host}/",
                    Type = AcceptedEula,
                    Value = acceptances.ContainsKey(Subject(request)).ToString()
                }
            });

            app.MapPost("/api/claims/eula", (HttpRequest request) => acceptances[Subject(request)] = DateTime.UtcNow);
        }

        private static string Subject(HttpRequest request) =>
            new JsonWebToken(request.Headers.Authorization.ToString()["Bearer ".Length..]).Subject;
    }
}
