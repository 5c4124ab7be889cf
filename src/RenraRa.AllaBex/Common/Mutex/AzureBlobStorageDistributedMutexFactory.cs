/*
 * Implements a distributed lock on an Azure blob lease; each mutex uses a blob named
 * DistributedMutex/{key} in one container. AcquireAsync creates the blob if needed and waits while
 * another holder leases it. It then starts a background loop that acquires the lease and keeps
 * renewing it, while the caller polls until a lease id appears or waitTimeout passes. The renewal
 * token source and task are handed to the instance, so ReleaseAsync or DisposeAsync can stop
 * renewal before releasing. LeaseId and the renewal fields hold one lease at a time.
 */
using Azure;
using Azure.Identity;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.Common.Mutex
{
    public class AzureBlobStorageDistributedMutexFactory : IDistributedMutexFactory
    {
        private readonly BlobContainerClient ContainerClient;

        public AzureBlobStorageDistributedMutexFactory(IOptions<AzureBlobStorageDistributedMutexOptions> options)
        {
            // A non-empty connection string takes precedence; otherwise AccountUri is used with
            // DefaultAzureCredential.
            if (!string.IsNullOrEmpty(options.Value.ConnectionString))
            {
                ContainerClient = new BlobContainerClient(
                    options.Value.ConnectionString,
                    options.Value.ContainerName);
            }
            else
            {
                var serviceClient = new BlobServiceClient(options.Value.AccountUri, new DefaultAzureCredential());
                ContainerClient = serviceClient.GetBlobContainerClient(options.Value.ContainerName);
            }
        }

        public IDistributedMutex Create(string key, bool fullyQualifyKey)
        {
            if (string.IsNullOrEmpty(key))
            {
                // Use entry assembly name
                key = Assembly.GetEntryAssembly().GetName().Name;
            }
            // Both steps can apply. In an entry assembly named App, an empty key with
            // fullyQualifyKey true gives App.App, and key Jobs gives App.Jobs.
            if (!string.IsNullOrEmpty(key) & fullyQualifyKey)
            {
                // Combine entry assembly name with key name
                key = Assembly.GetEntryAssembly().GetName().Name + "." + key;
            }

            return new AzureBlobStorageDistributedMutex(key, ContainerClient);
        }
    }

    internal class AzureBlobStorageDistributedMutex : IDistributedMutex, IAsyncDisposable
    {
        private readonly BlobContainerClient ContainerClient;

        private readonly string Key;

        /// <summary>
        /// Set by the renewal loop once a lease is granted; AcquireAsync waits for it to be
        /// non-empty, and ReleaseAsync checks it.
        /// </summary>
        private string LeaseId;

        // stops the renewal of the lease held, when it is released
        private CancellationTokenSource RenewalCancellation;

        private Task RenewalTask;

        internal AzureBlobStorageDistributedMutex(string key, BlobContainerClient containerClient)
        {
            ContainerClient = containerClient;
            Key = key;
        }

        async public Task AcquireAsync(TimeSpan leaseDuration, TimeSpan waitTimeout, CancellationToken cancellationToken)
        {
            // Create lock blob to check
            var blob = ContainerClient.GetBlobClient($"DistributedMutex/{Key}");
            try
            {
                // An existing blob may be leased by someone else, so wait until it is free; a
                // missing blob is created empty so that a lease can be taken on it.
                if (await blob.ExistsAsync(cancellationToken))
                {
                    // Check if already locked
                    await WaitForLeaseAvailable(blob, cancellationToken);
                }
                else
                {
                    await blob.UploadAsync(BinaryData.FromString(string.Empty), cancellationToken);
                }

                try
                {
                    // Acquire a new lease, then renew it until it is released
                    Response<BlobLease> leaseResponse = null;
                    // leaseCancellation is cancelled only when a renewal does not return 200, so
                    // the loop's next request fails; cancelDaemon is linked to the caller's token
                    // and ends the loop.
                    var leaseCancellation = new CancellationTokenSource();
                    CancellationTokenSource cancelDaemon = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                    Task daemonTask = Task.Run(async () =>
                    {
                        // Each pass either acquires or renews, then sleeps a third of the lease
                        // duration, capped at 3 seconds: a 60 s lease sleeps 3000 ms and a 6 s
                        // lease sleeps 2000 ms.
                        while (!cancelDaemon.Token.IsCancellationRequested)
                        {
                            if (leaseResponse != null)
                            {
                                // renew lease
                                var leaseClient = blob.GetBlobLeaseClient(leaseResponse.Value.LeaseId);
                                Response<BlobLease> response = await leaseClient.RenewAsync(null, leaseCancellation.Token);
                                if (response.GetRawResponse().Status != 200)
                                {
                                    leaseCancellation.Cancel();
                                }
                                else
                                {
                                    leaseResponse = response;
                                }
                            }
                            else
                            {
                                // lease not acquired yet
                                var leaseClient = blob.GetBlobLeaseClient();
                                leaseResponse = await leaseClient.AcquireAsync(leaseDuration,
                                    null, leaseCancellation.Token);
                                // Only a 201 response records LeaseId, which ends the caller's
                                // wait; a LeaseAlreadyPresent conflict arrives as a
                                // RequestFailedException and faults this loop.
                                if (leaseResponse.GetRawResponse().Status == 201)
                                {
                                    LeaseId = leaseResponse.Value.LeaseId;
                                }
                            }

                            Thread.Sleep((int)Math.Min(leaseDuration.TotalMilliseconds / 3, 3000));
                        }
                    });

                    var stopwatch = System.Diagnostics.Stopwatch.StartNew();
                    try
                    {
                        // Polls every 100 ms; a faulted loop is awaited so that its exception,
                        // such as the lease conflict caught below, is rethrown here.
                        while (string.IsNullOrEmpty(LeaseId))
                        {
                            await Task.Delay(100, cancellationToken);

                            if (daemonTask.IsFaulted)
                            {
                                // the lease could not be acquired: its error is handled below
                                await daemonTask;
                            }

                            // Timeout.InfiniteTimeSpan disables the deadline; with a 5-second
                            // waitTimeout, the loop gives up after about 50 polls.
                            if (string.IsNullOrEmpty(LeaseId) &&
                                waitTimeout != Timeout.InfiniteTimeSpan &&
                                stopwatch.Elapsed >= waitTimeout)
                            {
                                throw new TimeoutException();
                            }
                        }

                        // The still-running renewal loop now belongs to the instance, so
                        // ReleaseAsync can stop it.
                        RenewalCancellation = cancelDaemon;
                        RenewalTask = daemonTask;
                        return;
                    }
                    catch
                    {
                        // On timeout, cancellation or a fault, the loop is stopped and awaited
                        // before the exception propagates, so renewal does not outlive a failed
                        // acquire.
                        cancelDaemon.Cancel();
                        await daemonTask;
                        throw;
                    }
                }
                catch (RequestFailedException exception)
                {
                    // The blob was already leased when the loop tried to take it; wait for it to
                    // clear, then run the whole acquire again, which restarts the waitTimeout
                    // clock.
                    if (exception.Status == 409 &&
                        exception.ErrorCode == BlobErrorCode.LeaseAlreadyPresent.ToString())
                    {
                        // Failed to acquire new lease, check if someone else has
                        await WaitForLeaseAvailable(blob, cancellationToken);

                        // Attempt to recursively acquire a lease
                        await AcquireAsync(leaseDuration, waitTimeout, cancellationToken);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            catch (OperationCanceledException exception)
            {
                // A lease taken before cancellation is released, so it is not left held until it
                // expires.
                if (LeaseId != null)
                {
                    // operation was cancelled - release lock
                    var leaseClient = blob.GetBlobLeaseClient(LeaseId);
                    await leaseClient.ReleaseAsync();
                    LeaseId = null;
                }
                throw exception;
            }
        }

        /// <summary>
        /// Reads the lease status every 3 seconds until it is no longer Locked; cancellation ends
        /// the wait with OperationCanceledException.
        /// </summary>
        async private static Task WaitForLeaseAvailable(BlobClient blob, CancellationToken cancellationToken)
        {
            // Check if someone else has a lease
            LeaseStatus leaseStatus = (await blob.GetPropertiesAsync(null, cancellationToken)).Value.LeaseStatus;
            while (leaseStatus == LeaseStatus.Locked)
            {
                // Refresh status
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(3000, cancellationToken);
                leaseStatus = (await blob.GetPropertiesAsync(null, cancellationToken)).Value.LeaseStatus;
            };
        }

        async public ValueTask DisposeAsync()
        {
            await ReleaseAsync();
        }

        async public Task ReleaseAsync()
        {
            // Without a lease id there is nothing to release, so repeated calls, or calls before
            // acquiring, do nothing.
            if (!string.IsNullOrEmpty(LeaseId))
            {
                // stop renewing the lease before it is released
                if (RenewalCancellation != null)
                {
                    RenewalCancellation.Cancel();
                    // Waiting through Task.WhenAny on the single task lets the renewal loop finish
                    // without rethrowing its fault.
                    await Task.WhenAny(RenewalTask);
                    RenewalCancellation.Dispose();
                    RenewalCancellation = null;
                }

                var blobClient = ContainerClient.GetBlobClient($"DistributedMutex/{Key}");
                var leaseClient = blobClient.GetBlobLeaseClient(LeaseId);
                await leaseClient.ReleaseAsync();

                // Cleared only after the service accepts the release; if that call throws, LeaseId
                // is kept.
                LeaseId = null;
            }
        }
    }
}
