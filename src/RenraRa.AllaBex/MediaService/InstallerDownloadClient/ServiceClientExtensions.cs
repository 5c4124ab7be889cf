using RenraRa.AllaBex.ServiceModel.ServiceClient.Api;
using Microsoft.Extensions.DependencyInjection;

namespace RenraRa.AllaBex.MediaService.InstallerDownloadClient
{
    public static class ServiceClientExtensions
    {
        public static IApiClientBuilder AddInstallerDownloadClient(this IServiceCollection services)
        {
            return services.AddApiClient<IInstallerDownloadClient, InstallerDownloadClient>("MediaService", options =>
            {
            }).AddErrorHandlers();
        }
    }
}
