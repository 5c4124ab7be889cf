/*
 * Downloads an installer through the injected client and buffers it fully in memory while driving
 * the progress bar. It then checks the data's MD5 against the hash supplied with the download,
 * writes the file to the temp folder, launches it and closes the window. The caller shows the
 * window before awaiting DownloadAndStartUpdatedInstaller, so the progress updates are visible. A
 * short read or a hash mismatch throws DownloadFailedException and leaves the window open for the
 * caller to close.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using RenraRa.AllaBex.Common.WPF.UpdateHandler.Models;
using RenraRa.AllaBex.MediaService.InstallerDownloadClient;

namespace RenraRa.AllaBex.Common.WPF.UpdateHandler.Dialogs
{
    /// <summary>
    /// Interaction logic for WindowDownloadingUpdate.xaml
    /// </summary>
    public partial class WindowDownloadingUpdate : Window
    {
        private readonly IInstallerDownloadClient installerDownloadClient;

        public WindowDownloadingUpdate(IInstallerDownloadClient installerDownloadClient)
        {
            InitializeComponent();

            this.installerDownloadClient = installerDownloadClient;
        }

        public async Task DownloadAndStartUpdatedInstaller(UpdateStatus updateStatus)
        {
            // Start with indeterminate progress bar
            await ProgressBarDownload.Dispatcher.InvokeAsync(() => ProgressBarDownload.IsIndeterminate = true);

            // first get file from CDN
            var streamingDownload = await installerDownloadClient.DownloadInstallerAsync(updateStatus.Name);
            await using var downloadStream = streamingDownload.Stream;

            // The buffer is sized from the reported Length, and the loop stops once that many
            // bytes have arrived; a Length of 0 skips the loop and goes straight to the MD5 check.
            var installerBytes = new byte[streamingDownload.Length];
            var totalBytesDownloaded = 0;

            // Change progress bar to determinate, since we know the full file length
            await ProgressBarDownload.Dispatcher.InvokeAsync(() => ProgressBarDownload.IsIndeterminate = false);

            // Read in-memory as bytes (this will be saved to temp folder after MD5 check)
            while (totalBytesDownloaded < installerBytes.Length)
            {
                var buffer = new byte[1024];
                // ReadAsync may return fewer than 1024 bytes, so only numBytes bytes are copied
                // and counted.
                var numBytes = await streamingDownload.Stream.ReadAsync(buffer);
                // A zero-byte read means the stream ended before Length bytes were received.
                if (numBytes == 0)
                {
                    throw new Exceptions.DownloadFailedException("Download ended before the full file was received");
                }
                Array.Copy(buffer, 0, installerBytes, totalBytesDownloaded, numBytes);
                totalBytesDownloaded += numBytes;

                // For example, 512 of 2048 bytes gives 512 / 2048 * 100 = 25.
                var percentage = (double)totalBytesDownloaded / installerBytes.Length * 100.0;
                await ProgressBarDownload.Dispatcher.InvokeAsync(() => ProgressBarDownload.Value = percentage);
            }

            // verify MD5: a download without one is not run
            if (streamingDownload.MD5 == null || !MD5.HashData(installerBytes).SequenceEqual(streamingDownload.MD5))
            {
                throw new Exceptions.DownloadFailedException("MD5 Checksum mismatch after download");
            }

            // save bytes to temp folder
            var installerPath = Path.Combine(Path.GetTempPath(), updateStatus.FileName);
            // Any existing temp file with the same name is overwritten.
            await File.WriteAllBytesAsync(installerPath, installerBytes);

            // finally execute from the temp folder
            if (Path.GetExtension(installerPath).Equals(".msi", StringComparison.InvariantCultureIgnoreCase))
            {
                // msiexec gets only the bare file name, so the working directory is set to the
                // temp folder where it was written.
                new System.Diagnostics.Process
                    { StartInfo = { FileName = "msiexec.exe", ArgumentList = { "/i", updateStatus.FileName }, WorkingDirectory = Path.GetDirectoryName(installerPath) } }
                    .Start();
            }
            else
            {
                // Other files are started directly by their full temp path.
                new System.Diagnostics.Process { StartInfo = { FileName = installerPath } }.Start();
            }

            // Start does not wait for the installer, so the window closes as soon as it is
            // launched.
            Close();
        }
    }
}
