/*
 * Contract for comparing the running version with the installer published under a name.
 */
using System.Threading.Tasks;
using RenraRa.AllaBex.Common.WPF.UpdateHandler.Models;

namespace RenraRa.AllaBex.Common.WPF.UpdateHandler.Services
{
    public interface IUpdateCheckService
    {
        Task<UpdateStatus> GetUpdateStatusAsync(string installerName);
    }
}
