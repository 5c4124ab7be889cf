using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using RenraRa.AllaBex.Authentication;
using RenraRa.AllaBex.Authentication.Authorization.CustomFilters;
using RenraRa.AllaBex.ServiceModel.ServiceClient;
using RenraRa.AllaBex.Stubs;
using Xunit;

namespace RenraRa.AllaBex.Tests
{
    /// <summary>
    /// A web service of the product on 127.0.0.1 that signs its users in with <c>AddJwtBearerAuthentication</c>
    /// against the stand-in token authority, with the stub server as its claim issuer.
    /// </summary>
    public class AuthenticationTests : IAsyncLifetime
    {
        private TokenAuthority authority;
        private StubServerFixture claimIssuer;
        private WebApplication service;
        private HttpClient client;

        public async Task InitializeAsync()
        {
            authority = await TokenAuthority.StartAsync();
            claimIssuer = await StubServerFixture.StartAsync();
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            builder.Services.AddServiceClient(options => options.Endpoints["ClaimIssuer"] = claimIssuer.Url);
            builder.Services.AddJwtBearerAuthentication(options =>
            {
                options.TokenSources = new Dictionary<string, string> { ["SignIn"] = authority.Url };
                options.ClaimIssuers = new[] { new ClaimIssuerEndpoint { Name = "ClaimIssuer", Path = "api/claims" } };
                options.Audience = "device-setup";
            });
            // The stand-in authority publishes its keys over plain http.
            builder.Services.Configure<JwtBearerOptions>("SignIn", options => options.RequireHttpsMetadata = false);
            builder.Services.AddControllers().AddApplicationPart(typeof(UserController).Assembly);
            service = builder.Build();
            service.UseAuthentication();
            service.UseAuthorization();
            service.MapControllers();
            await service.StartAsync();
            client = new HttpClient { BaseAddress = new Uri(service.Urls.First()) };
        }

        private string Token(string subject, DateTime expires, string audience = "device-setup") => authority.Issue(new Dictionary<string, object>
        {
            ["sub"] = subject,
            ["aud"] = audience,
            ["oid"] = $"oid-{subject}",
            ["emails"] = new[] { $"{subject}@example.com" },
            ["name"] = $"User {subject}"
        }, expires);

        private async Task AcceptEulaAsync(string token)
        {
            using var issuer = new HttpClient { BaseAddress = new Uri(claimIssuer.Url) };
            issuer.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            (await issuer.PostAsync("api/claims/eula", null)).EnsureSuccessStatusCode();
        }

        private async Task<HttpResponseMessage> GetAsync(string path, string token, bool noCache = false)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            request.Headers.Authorization = token == null ? null : new AuthenticationHeaderValue("Bearer", token);
            request.Headers.CacheControl = noCache ? new CacheControlHeaderValue { NoCache = true } : null;
            return await client.SendAsync(request);
        }

        [Fact]
        public async Task TheUserHasTheTokensClaimsAndThoseOfTheClaimIssuer()
        {
            var token = Token("ada", DateTime.UtcNow.AddHours(1));
            Assert.Equal(HttpStatusCode.Forbidden, (await GetAsync("user", token)).StatusCode);

            await AcceptEulaAsync(token);

            // The user's claims are cached until a request asks for them anew.
            Assert.Equal(HttpStatusCode.Forbidden, (await GetAsync("user", token)).StatusCode);
            var user = await GetAsync("user", token, noCache: true);
            Assert.Equal(new[] { "oid-ada", "ada@example.com", "User ada", "True" }, await user.Content.ReadFromJsonAsync<string[]>());
        }

        [Fact]
        public async Task ClaimsMissedWhileTheClaimIssuerIsDownAreAskedForAgain()
        {
            var token = Token("cy", DateTime.UtcNow.AddHours(1));
            var url = claimIssuer.Url;
            await claimIssuer.DisposeAsync();
            Assert.Equal(HttpStatusCode.Forbidden, (await GetAsync("user", token)).StatusCode);

            claimIssuer = await StubServerFixture.StartAsync($"--urls={url}");
            await AcceptEulaAsync(token);

            Assert.Equal(HttpStatusCode.OK, (await GetAsync("user", token)).StatusCode);
        }

        [Theory]
        [InlineData("none")]
        [InlineData("expired")]
        [InlineData("another audience")]
        public async Task ARequestWithoutAValidTokenIsRefused(string fault)
        {
            var token = fault switch
            {
                "expired" => Token("ada", DateTime.UtcNow.AddMinutes(-10)),
                "another audience" => Token("ada", DateTime.UtcNow.AddHours(1), "another-app"),
                _ => null
            };

            Assert.Equal(HttpStatusCode.Unauthorized, (await GetAsync("user", token)).StatusCode);
        }

        [Theory]
        [InlineData("user/anonymous")]
        [InlineData("open")]
        public async Task AUserWithoutTheAcceptedEulaGetsAnonymousActions(string path)
        {
            Assert.Equal(HttpStatusCode.OK, (await GetAsync(path, Token("bob", DateTime.UtcNow.AddHours(1)))).StatusCode);
        }

        [Fact]
        public void AFullNameIsMadeOfTheGivenNameAndSurname()
        {
            var user = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.GivenName, "Ada"), new Claim(ClaimTypes.Surname, "Lovelace") }));

            Assert.Equal("Ada Lovelace", user.FullName());
        }

        [Fact]
        public async Task AServiceRoutedActionCallsItsServiceWithTheCallersToken()
        {
            var token = Token("eve", DateTime.UtcNow.AddHours(1));
            await AcceptEulaAsync(token);

            var response = await GetAsync("gateway/claims", token);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var claim = Assert.Single(await response.Content.ReadFromJsonAsync<ClaimSlim[]>());
            Assert.Equal((claimIssuer.Url + "/", "True"), (claim.Issuer, claim.Value));
        }

        public async Task DisposeAsync()
        {
            client.Dispose();
            await service.DisposeAsync();
            await claimIssuer.DisposeAsync();
            await authority.DisposeAsync();
        }
    }

    [ApiController, Route("user"), Authorize, RequireEulaAgreed]
    public class UserController : ControllerBase
    {
        [HttpGet]
        public string[] Get() => new[] { User.UserId(), User.Email(), User.FullName(), User.GetClaim(ClaimIssuerRoutes.AcceptedEula) };

        [HttpGet("anonymous"), AllowAnonymous]
        public string Anonymous() => "anonymous";
    }

    [ApiController, Route("open"), AllowAnonymous, RequireEulaAgreed]
    public class OpenController : ControllerBase
    {
        [HttpGet]
        public string Get() => "open";
    }

    [ServiceRoute("ClaimIssuer", "gateway/claims")]
    public class GatewayController : Controller
    {
        [HttpGet]
        public Task<ClaimSlim[]> Get(IServiceClient client) => client.GetAsync<ClaimSlim[]>("api/claims");
    }
}
