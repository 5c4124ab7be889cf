/*
 * Runs each registered token-validated handler in turn when a JWT is validated, then the base
 * event.
 */
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication.JwtBearer;

namespace RenraRa.AllaBex.Authentication
{
  internal class JwtBearerEventHandler : JwtBearerEvents
  {
    private readonly IEnumerable<ITokenValidatedEventHandler> tokenValidationHandlers;

    public JwtBearerEventHandler(IEnumerable<ITokenValidatedEventHandler> tokenValidationHandlers)
    {
      this.tokenValidationHandlers = tokenValidationHandlers;
    }

    public override async Task TokenValidated(TokenValidatedContext context)
    {
      // Handlers are awaited one at a time in registration order. An exception stops the remaining
      // handlers and the base call.
      foreach (var handler in tokenValidationHandlers)
        await handler.OnTokenValidated(context);
      await base.TokenValidated(context);
    }
  }
}
