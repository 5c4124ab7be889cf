namespace RenraRa.AllaBex.GulliverEndUserTools.Common.Services
{
    using System;
    using System.Linq;
    using Microsoft.Extensions.DependencyInjection;

    /// <summary>
    /// Extensions on setting up the <see cref="GulliverDeviceApiDfuPackageDownloader"/> service
    /// </summary>
    public static class GulliverDeviceApiDfuPackageDownloaderExtensions
    {
        /// <summary>
        /// Configure the service collection to use the <see cref="GulliverDeviceApiDfuPackageDownloader" />
        /// </summary>
        /// <param name="services">modify the supplied service collection.</param>
        /// <returns>The modified service collection.</returns>
        public static IServiceCollection UseGulliverDeviceApiDfuDownloader(this IServiceCollection services)
        {
            // Only the service type is compared, so any earlier IDfuPackageDownloader registration
            // throws here, whatever its lifetime.
            if (services.Any(x => x.ServiceType == typeof(IDfuPackageDownloader)))
            {
                throw new Exception("An implementation of IDfuPackageDownloader already exists.");
            }

            // Transient, so each resolution builds a new downloader around the injected client.
            services.AddTransient<IDfuPackageDownloader, GulliverDeviceApiDfuPackageDownloader>();

            return services;
        }
    }
}
