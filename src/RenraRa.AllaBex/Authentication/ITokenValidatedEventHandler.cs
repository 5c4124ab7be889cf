using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication.JwtBearer;

namespace RenraRa.AllaBex.Authentication
{
  public interface ITokenValidatedEventHandler
  {
    Task OnTokenValidated(TokenValidatedContext context);
  }
}
