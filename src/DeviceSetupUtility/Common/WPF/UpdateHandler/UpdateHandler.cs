/*
 * Runs the whole update flow: it gets the status, returns on NoUpdate, and otherwise shows the
 * availability dialog modally over the caller window. If the user accepts, it resolves a new
 * download window, shows it and awaits the download and launch. An accepted or required update
 * then shuts the application down. Any exception after the check is logged, closes an open
 * download window and shows the error dialog, and the application still shuts down if the update
 * was required. The optional brush becomes the background of every dialog shown.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using RenraRa.AllaBex.Common.WPF.UpdateHandler.Dialogs;
using RenraRa.AllaBex.Common.WPF.UpdateHandler.Models;
using RenraRa.AllaBex.Common.WPF.UpdateHandler.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace RenraRa.AllaBex.Common.WPF.UpdateHandler
{
    public class UpdateHandler : IUpdateHandler
    {
        private readonly IUpdateCheckService updateCheckService;
        private readonly IServiceProvider services;
        private readonly ILogger<UpdateHandler> logger;

        public UpdateHandler(IServiceProvider services, IUpdateCheckService updateCheckService, ILogger<UpdateHandler> logger)
        {
            this.services = services;
            this.updateCheckService = updateCheckService;
            this.logger = logger;
        }

        public async Task HandleApplicationUpdate(Window callerWindow, string installerName, Brush? dialogBackgroundBrush = null)
        {
            // The shown check service catches its own errors and reports NoUpdate, so a failed
            // check ends the flow here without a dialog.
            var updateStatus = await updateCheckService.GetUpdateStatusAsync(installerName);
            if (updateStatus.Status == UpdateCheckStatus.NoUpdate)
            {
                return;
            }
            
            var requiredToUpdate = updateStatus.Status == UpdateCheckStatus.RequiredToUpdate;
            // Declared outside the try so the catch block can close a download window that is
            // still open.
            WindowDownloadingUpdate? windowDownload = null;

            try
            {
                // Show the user that there's an update available.
                var windowUpdateIsAvailable = new WindowUpdateIsAvailable(updateStatus.AvailableVersion, requiredToUpdate)
                {
                    Owner = callerWindow,
                };
                if (dialogBackgroundBrush != null)
                {
                    windowUpdateIsAvailable.Background = dialogBackgroundBrush;
                }
            
                // ShowDialog returns a nullable bool, and anything other than true counts as
                // declining.
                var userWantsToUpdateNow = windowUpdateIsAvailable.ShowDialog() == true;

                // If user wants to update now then start the downloading.
                if (userWantsToUpdateNow)
                {
                    windowDownload = services.GetRequiredService<WindowDownloadingUpdate>();
                    windowDownload.Owner = callerWindow;
                    if (dialogBackgroundBrush != null)
                    {
                        windowDownload.Background = dialogBackgroundBrush;
                    }
                    windowDownload.Show();
                    await windowDownload.DownloadAndStartUpdatedInstaller(updateStatus);
                }

                // If required to update or user decides to Update then shut down this application.
                if (userWantsToUpdateNow || requiredToUpdate)
                {
                    Application.Current.Shutdown();
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error downloading/starting installer");
                windowDownload?.Close();
                var windowUpdateError = new WindowUpdateError
                {
                    Owner = callerWindow
                };
                if (dialogBackgroundBrush != null)
                {
                    windowUpdateError.Background = dialogBackgroundBrush;
                }
                windowUpdateError.ShowDialog();
                
                // A failed required update shuts down too, so the application never keeps running
                // after one.
                if (requiredToUpdate)
                {
                    Application.Current.Shutdown();
                }
            }
        }
    }
}
