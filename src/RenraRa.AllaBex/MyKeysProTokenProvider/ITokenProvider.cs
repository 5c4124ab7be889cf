using System.Threading.Tasks;

namespace RenraRa.AllaBex.MyKeysProTokenProvider
{
    /// <summary>
    /// Hands out the access token of the signed-in MyKeysPro user.
    /// </summary>
    public interface ITokenProvider
    {
        Task<string> GetTokenAsync();
    }
}
