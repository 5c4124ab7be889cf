/*
 * Registers the update handler, the check service and the download window, together with the
 * installer download client they depend on.
 */
using RenraRa.AllaBex.Common.WPF.UpdateHandler.Dialogs;
using RenraRa.AllaBex.Common.WPF.UpdateHandler.Services;
using RenraRa.AllaBex.MediaService.InstallerDownloadClient;
using Microsoft.Extensions.DependencyInjection;

namespace RenraRa.AllaBex.Common.WPF.UpdateHandler
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddUpdateHandler(this IServiceCollection services)
        {
            services.AddInstallerDownloadClient();

            services.AddTransient<IUpdateHandler, UpdateHandler>();
            services.AddTransient<IUpdateCheckService, UpdateCheckService>();
            // Transient matters here because a closed WPF window cannot be shown again, so each
            // download needs a new instance.
            services.AddTransient<WindowDownloadingUpdate>();

            return services;
        }
    }
}
