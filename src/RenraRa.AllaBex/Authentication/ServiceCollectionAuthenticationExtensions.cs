/*
 * Registers JWT bearer authentication with one scheme per configured token source, plus a default
 * authorization policy that accepts any of them. It also registers the claim aggregation services.
 * Options are built once through the callback and registered as a singleton IOptions for the
 * aggregator and providers. Each token-validated event goes through JwtBearerEventHandler to
 * ClaimInjector, which adds claims that ClaimAggregator gathers from NullClaimProvider and from
 * one ServiceClaimProvider per configured claim issuer.
 */
using System.Linq;
using System.Security.Claims;

using RenraRa.AllaBex.Authentication;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Options;

namespace RenraRa.AllaBex.Authentication
{
  public static class ServiceCollectionAuthenticationExtensions
  {
    public static IServiceCollection AddJwtBearerAuthentication(this IServiceCollection services, Action<AuthenticationOptions> setupOptions)
    {
      // Changes the handler's process-wide inbound claim map, so it affects every token read in
      // the process, not only these schemes.
      SetupClaimMappings();
      var options = new AuthenticationOptions();
      setupOptions(options);

      var tokenSources = options.TokenSources;
      if (tokenSources == null)
        throw new InvalidOperationException("No token sources provided.");

      var schemes = options.TokenSources.Keys.ToArray();
      // The first key enumerated becomes the challenge and forbid scheme. An empty TokenSources
      // makes First throw.
      var defaultScheme = schemes.First();

      var authenticationBuilder = services.AddAuthentication(o =>
      {
        o.DefaultChallengeScheme = defaultScheme;
        o.DefaultForbidScheme = defaultScheme;
      });

      foreach (var sourceName in tokenSources.Keys)
      {
        authenticationBuilder.AddJwtBearer(sourceName, jwtOptions =>
        {
          jwtOptions.IncludeErrorDetails = true;
          // Each loop iteration captures its own sourceName, so each scheme gets the authority
          // stored under its own key.
          jwtOptions.Authority = tokenSources[sourceName];
          jwtOptions.Audience = options.Audience;
          // With RefreshOnIssuerKeyNotFound off, a token signed with a key missing from the loaded
          // metadata is rejected rather than triggering a metadata refresh.
          jwtOptions.RefreshOnIssuerKeyNotFound = false;
          jwtOptions.TokenValidationParameters = new TokenValidationParameters
          {
            ValidateLifetime = true,
            ValidateIssuer = true,
            ValidateAudience = true
          };
          // The events object is resolved from the container by type, which yields the
          // JwtBearerEventHandler registered below as JwtBearerEvents.
          jwtOptions.EventsType = typeof(JwtBearerEvents);
        });
      }

      services.AddAuthorization(authorizationOptions => {
        // An Authorize marker without a named policy accepts a user authenticated by any of the
        // token source schemes.
        authorizationOptions.DefaultPolicy = new AuthorizationPolicyBuilder()
                                              .RequireAuthenticatedUser()
                                              .AddAuthenticationSchemes(schemes)
                                              .Build();
      });

      return services.AddMemoryCache()
                     .AddSingleton(Options.Create(options))
                     .AddSingleton<JwtBearerEvents, JwtBearerEventHandler>()
                     .AddSingleton<ITokenValidatedEventHandler, ClaimInjector>()
                     .AddSingleton<IClaimProvider, NullClaimProvider>()
                     .AddSingleton<IClaimAggregator, ClaimAggregator>()
                     .AddClaimIssuers(options.ClaimIssuers)
                     .AddTransient<IClaimBuilder, ClaimBuilder>();
    }

    /// <summary>
    /// A null issuer list adds nothing. Each issuer gets its own singleton provider, whose factory
    /// closure captures that issuer.
    /// </summary>
    private static IServiceCollection AddClaimIssuers(this IServiceCollection services, IEnumerable<ClaimIssuerEndpoint> issuers)
    {
      if (issuers == null)
        return services;

      foreach (var issuer in issuers)
        _ = services.AddSingleton<IClaimProvider>(serviceProvider =>
          new ServiceClaimProvider(
            serviceProvider.GetService<ServiceModel.ServiceClient.IServiceClientFactory>(),
            serviceProvider.GetService<IHttpContextAccessor>(),
            issuer,
            serviceProvider.GetRequiredService<IOptions<AuthenticationOptions>>(),
            serviceProvider.GetRequiredService<ILogger<ServiceClaimProvider>>()));
      return services;
    }

    // unbreak the well-known claims in azure
    private static void SetupClaimMappings()
    {
      // Assignments overwrite existing entries; for example, "oid" values now surface as
      // ClaimTypes.Sid, which UserId reads first.
      var claimMap = Microsoft.IdentityModel.JsonWebTokens.JsonWebTokenHandler.DefaultInboundClaimTypeMap;
      claimMap["emails"] = ClaimTypes.Email;
      claimMap["name"] = ClaimTypes.Name;
      claimMap["ver"] = "http://schemas.microsoft.com/ws/2008/06/identity/claims/version";
      claimMap["iat"] = "http://schemas.microsoft.com/ws/2008/06/identity/claims/authenticationinstant";
      claimMap["oid"] = ClaimTypes.Sid;
    }
  }
}
