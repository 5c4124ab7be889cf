using RenraRa.AllaBex.GulliverSecurity.Models;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.GulliverSecurity.Services.SymmetricKeyCrypto
{
    /// <summary>
    /// Interface to read the Keys for a specific serial number via specific implementations
    /// provided for various allabex.
    /// </summary>
    public interface IKeysLoader
    {
        /// <summary>
        /// Gets the security flash storage for a lock serial number.
        /// </summary>
        /// <param name="sn">Lock serial number.</param>
        /// <returns>The security flash storage for the provided lock serial number.</returns>
        Task<SecurityFlashStorage> GetSecurityFlashStorage(string sn);
    }
}
