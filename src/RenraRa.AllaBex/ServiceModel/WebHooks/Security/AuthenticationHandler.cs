/*
 * Base for schemes that read the Authorization header and turn an identity produced by a subclass
 * into an AuthenticateResult. InitializeAsync must run first, because Scheme, Request and Response
 * all read the values it stores. A missing header or a null identity gives NoResult, an exception
 * from the subclass gives Fail, and challenge and forbid only set the status code.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Security
{
    public abstract class AuthenticationHandler : IAuthenticationHandler
    {
        protected AuthenticationHandler(ICredentialStore credentialStore)
        {
            CredentialStore = credentialStore;
        }

        protected ICredentialStore CredentialStore { get; }
        protected AuthenticationScheme Scheme { get; private set; }
        protected Microsoft.AspNetCore.Http.HttpContext Context { get; private set; }
        protected Microsoft.AspNetCore.Http.HttpRequest Request => Context.Request;
        protected Microsoft.AspNetCore.Http.HttpResponse Response => Context.Response;

        public async Task<AuthenticateResult> AuthenticateAsync()
        {
            if (!Request.Headers.TryGetValue(HeaderNames.Authorization, out StringValues authorization))
            {
                return AuthenticateResult.NoResult();
            }

            try
            {
                // The StringValues header converts implicitly to one string for the subclass.
                var identity = await AuthenticateAsync(authorization);
                if (identity == null)
                {
                    // NoResult, unlike Fail, leaves the request unauthenticated without an error,
                    // so other schemes can still decide.
                    return AuthenticateResult.NoResult();
                }

                var ticket = new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name);
                return AuthenticateResult.Success(ticket);
            }
            catch (Exception ex)
            {
                // Only the exception message is carried into the failure.
                return AuthenticateResult.Fail(ex.Message);
            }
        }

        public Task ChallengeAsync(AuthenticationProperties properties)
        {
            Response.StatusCode = 401;
            // The challenge names only the scheme, for example "Signature", with no parameters.
            Response.Headers[HeaderNames.WWWAuthenticate] = Scheme.Name;
            return Task.CompletedTask;
        }

        public Task ForbidAsync(AuthenticationProperties properties)
        {
            Response.StatusCode = 403;
            return Task.CompletedTask;
        }

        public Task InitializeAsync(AuthenticationScheme scheme, Microsoft.AspNetCore.Http.HttpContext context)
        {
            Scheme = scheme;
            Context = context;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Subclasses return null for unrecognised credentials, or throw to make authentication
        /// fail.
        /// </summary>
        protected abstract Task<System.Security.Principal.IIdentity> AuthenticateAsync(string authorization);
    }
}
