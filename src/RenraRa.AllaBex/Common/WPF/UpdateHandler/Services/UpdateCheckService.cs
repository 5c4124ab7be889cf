/*
 * Compares the entry assembly's version with the installer info fetched by name and classifies the
 * result. The info request starts before the local version is read and is awaited afterwards, so
 * the two overlap. Every failure, including an empty name, is logged and turned into NoUpdate, so
 * callers never see an exception from this method.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using RenraRa.AllaBex.Common.WPF.UpdateHandler.Models;
using RenraRa.AllaBex.MediaService.InstallerDownloadClient;
using RenraRa.AllaBex.MediaService.Models;
using Microsoft.Extensions.Logging;

namespace RenraRa.AllaBex.Common.WPF.UpdateHandler.Services
{
    public class UpdateCheckService : IUpdateCheckService
    {
        private readonly IInstallerDownloadClient installerDownloadClient;
        private readonly ILogger<UpdateCheckService> logger;

        public UpdateCheckService(IInstallerDownloadClient installerDownloadClient, ILogger<UpdateCheckService> logger)
        {
            this.installerDownloadClient = installerDownloadClient;
            this.logger = logger;
        }

        public async Task<UpdateStatus> GetUpdateStatusAsync(string installerName)
        {
            try
            {
                if (string.IsNullOrEmpty(installerName))
                {
                    // Thrown inside the try, so a null or empty name ends as a logged NoUpdate.
                    throw new ArgumentNullException(nameof(installerName));
                }

                var installerInfoTask = installerDownloadClient.GetInstallerInfoAsync(installerName);

                var assembly = Assembly.GetEntryAssembly(); // get the assembly of the entry point executable, not this library
                // Without an entry assembly or a version, 0.0.0 is used, so any published version
                // counts as newer.
                var version = assembly?.GetName().Version ?? new Version(0, 0, 0);

                var installerInfo = await installerInfoTask;

                var availableUpdate = new UpdateStatus
                {
                    AvailableVersion = installerInfo.Version,
                    Name = installerInfo.Name,
                    FileName = installerInfo.FileName
                };

                // Example: if the app runs 1.2 and 1.3 is published, a minimum of 1.2.5 gives
                // RequiredToUpdate, while a minimum of 1.1 or none gives UpdateAvailable. If 1.2
                // is published, the result is NoUpdate whatever the minimum.
                if (availableUpdate.AvailableVersion > version)
                {
                    if (installerInfo.MinimumVersion != null && installerInfo.MinimumVersion > version)
                    {
                        availableUpdate.Status = UpdateCheckStatus.RequiredToUpdate;
                    }
                    else
                    {
                        availableUpdate.Status = UpdateCheckStatus.UpdateAvailable;
                    }
                }
                else
                {
                    availableUpdate.Status = UpdateCheckStatus.NoUpdate;
                }

                return availableUpdate;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error checking for available updates");
                // The default version and empty names are never used, because UpdateHandler
                // returns on NoUpdate before reading them.
                return new UpdateStatus{Status = UpdateCheckStatus.NoUpdate};
            }
        }
    }
}
