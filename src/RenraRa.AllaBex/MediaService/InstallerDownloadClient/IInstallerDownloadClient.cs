using System.Threading.Tasks;
using RenraRa.AllaBex.MediaService.Models;

namespace RenraRa.AllaBex.MediaService.InstallerDownloadClient
{
    public interface IInstallerDownloadClient
    {
        Task<InstallerInfo> GetInstallerInfoAsync(string installerName);
        Task<StreamingDownload> DownloadInstallerAsync(string installerName);
    }
}
