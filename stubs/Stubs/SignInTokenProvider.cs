// Stand-in for the product's sign-in (the MSAL public client token provider): hands out the token
// it was given, or none when no one is signed in.
using RenraRa.AllaBex.MyKeysProTokenProvider;

namespace RenraRa.AllaBex.Stubs
{
    public class SignInTokenProvider : ITokenProvider
    {
        private readonly string token;

        public SignInTokenProvider(string token)
        {
            this.token = token;
        }

        public Task<string> GetTokenAsync() => Task.FromResult(token);
    }
}
