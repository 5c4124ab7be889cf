/*
 * Wraps a shared service client with typed calls to the device service's HTTP API, covering
 * billing, jobs, device provisioning, transponder backups, firmware (DFU) packages and
 * entitlements. Most methods either return a body deserialized by the service client, or take the
 * raw response, call EnsureSuccessStatusCode and read the body as bytes. Where a serial number
 * goes in a header rather than the route, it is added by SetSerialNumber inside the request
 * callback. The running-jobs list for a serial number is cached in memory for three minutes under
 * "{serial}.RunningJobs", and job creation or update removes that entry so later reads go back to
 * the service.
 */
using RenraRa.AllaBex.Payments.Model;
using RenraRa.AllaBex.RWDeviceService.DomainModels.Billing;
using RenraRa.AllaBex.RWDeviceService.DomainModels.Jobs;
using RenraRa.AllaBex.RWDeviceService.DomainModels.Device;
using RenraRa.AllaBex.RWDeviceService.DomainModels.Software;
using RenraRa.AllaBex.RWDeviceService.DomainModels.Transponder;
using RenraRa.AllaBex.ServiceModel.ServiceClient;
using RenraRa.AllaBex.ServiceModel.ServiceClient.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using RenraRa.AllaBex.RWDeviceService.DomainModels;
using Ardalis.GuardClauses;
using System.Net;
using Microsoft.Extensions.Caching.Memory;
using RenraRa.AllaBex.RWDeviceService.DomainModels.Reports;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
#pragma warning restore 1591

namespace RenraRa.AllaBex.RWDeviceServiceClient
{
#pragma warning disable 1591
    /// <summary>
    /// Cache access is wrapped so that a disposed IMemoryCache is logged and treated as a miss or a
    /// no-op, never as a failed call.
    /// </summary>
    public class RWDeviceServiceClient : ApiClient, IRWDeviceServiceClient
    {
        /// <summary>
        /// Shared body for typed posts whose route carries everything the service needs, such as
        /// refund and capture.
        /// </summary>
        private static readonly object EmptyObject = new object();

        /// <summary>
        /// Shared empty body for the untyped cancel post.
        /// </summary>
        private static readonly StringContent EmptyContent = new StringContent(string.Empty);

        /// <summary>
        /// Holds running-job lists keyed by "{serialNo}.RunningJobs"; read and written only through
        /// the helper methods below.
        /// </summary>
        private readonly IMemoryCache memoryCache;

        /// <summary>
        /// Used only to record ObjectDisposedException from the cache helpers.
        /// </summary>
        private readonly ILogger<RWDeviceServiceClient> logger;

        /// <summary>
        /// The base class exposes serviceClient as ServiceClient, which every call below goes
        /// through.
        /// </summary>
        public RWDeviceServiceClient(IServiceClient serviceClient, IMemoryCache memoryCache, ILogger<RWDeviceServiceClient> logger)
            : base(serviceClient)
        {
            this.memoryCache = memoryCache;
            this.logger = logger;
        }

        /// <summary>
        /// Posts the purchase order to the serial number's preview route and returns the receipt
        /// the service sends back.
        /// </summary>
        public async Task<Receipt> PreviewPurchaseAsync(string serialNo, PurchaseOrder po)
        {
            return await this.ServiceClient.PostAsync<Receipt>($"api/billing/{serialNo}/preview", po);
        }

        /// <summary>
        /// Keeps only AuthorizationCode from the result; any other fields of
        /// PaymentAuthorizationResult are dropped.
        /// </summary>
        public async Task<string> AuthorizePaymentAsync(string serialNo, PurchaseOrder po)
        {
            return (await this.ServiceClient.PostAsync<PaymentAuthorizationResult>($"api/billing/{serialNo}/authorize", po)).AuthorizationCode;
        }

        public async Task<Receipt> CollectPaymentAsync(string serialNumber, PurchaseOrder po)
        {
            return await this.ServiceClient.PostAsync<Receipt>($"api/billing/{serialNumber}/payment", po);
        }

        /// <summary>
        /// The refund is addressed by invoice number in the route, so EmptyObject is sent as the
        /// body.
        /// </summary>
        public async Task<Receipt> RefundPaymentAsync(string invoiceNumber)
        {
            return await this.ServiceClient.PostAsync<Receipt>($"api/billing/{invoiceNumber}/refund", EmptyObject);
        }

        /// <summary>
        /// The capture is addressed by the code in the route; the body is EmptyObject.
        /// </summary>
        public async Task<Receipt> CapturePaymentAsync(string authCode)
        {
            return await this.ServiceClient.PostAsync<Receipt>($"api/billing/{authCode}/capture", EmptyObject);
        }

        public async Task CancelPaymentAsync(string authCode)
        {
            // The response is neither checked nor read here.
            await this.ServiceClient.PostAsync($"api/billing/{authCode}/cancel", EmptyContent);
        }

        public async Task<Job> CreateJobAsync(Job job)
        {
            // Clearing before the post means the stale list is gone even if the post throws;
            // clearing again afterwards drops any list a concurrent GetRunningDeviceJobsAsync
            // cached while the post was in flight. A null SerialNo maps to the key ".RunningJobs".
            this.ClearRunningJobCache(job.SerialNo ?? string.Empty);
            var result = await this.ServiceClient.PostAsync<Job>("api/job", job);
            this.ClearRunningJobCache(job.SerialNo ?? string.Empty);
            return result;
        }

        public async Task<Job> UpdateJobAsync(Job job)
        {
            // Same before-and-after clearing as CreateJobAsync, for the same reasons.
            this.ClearRunningJobCache(job.SerialNo ?? string.Empty);
            var result = await this.ServiceClient.PutAsync<Job>("api/job", job);
            this.ClearRunningJobCache(job.SerialNo ?? string.Empty);
            return result;
        }

        /// <summary>
        /// Only ObjectDisposedException is caught, so a disposed cache cannot fail a job write; any
        /// other exception from Remove propagates.
        /// </summary>
        private void ClearRunningJobCache(string serialNo)
        {
            try
            {
                this.memoryCache.Remove($"{serialNo}.RunningJobs");
            }
            catch (ObjectDisposedException ex)
            {
                this.logger.LogError(ex, "MemoryCache is disposed!");
            }
        }

        public async Task<Job> GetJobAsync(Guid id)
        {
            return await this.ServiceClient.GetAsync<Job>($"api/job/{id}");
        }

        public async Task<IEnumerable<JobOperation>> GetJobOperationsAsync(Guid jobId)
        {
            return await this.ServiceClient.GetAsync<IEnumerable<JobOperation>>($"api/job/{jobId}/operations");
        }

        /// <summary>
        /// The overload taking a device id uses the DeviceId route; the one below uses SerialNo.
        /// </summary>
        public async Task<IEnumerable<Job>> GetDeviceJobsAsync(Guid deviceId)
        {
            return await this.ServiceClient.GetAsync<List<Job>>($"api/job/DeviceId/{deviceId}");
        }

        public async Task<IEnumerable<Job>> GetDeviceJobsAsync(string serialNo)
        {
            return await this.ServiceClient.GetAsync<List<Job>>($"api/job/SerialNo/{serialNo}");
        }

        /// <summary>
        /// Not cached, unlike the per-serial running-jobs query.
        /// </summary>
        public async Task<IEnumerable<Job>> GetAllRunningJobsAsync()
        {
            return await this.ServiceClient.GetAsync<List<Job>>("api/job/Running/All");
        }

        /// <summary>
        /// With ignoreCache true, the cache read is skipped but a non-empty result is still written
        /// back, which refreshes the entry. On a hit the caller gets the same List instance that
        /// was stored.
        /// </summary>
        public async Task<IEnumerable<Job>> GetRunningDeviceJobsAsync(string serialNo, bool ignoreCache = false)
        {
            if (!ignoreCache && TryGetCachedRunningJobs(serialNo, out var cachedJobs))
            {
                return cachedJobs;
            }

            var jobs = await this.ServiceClient.GetAsync<List<Job>>($"api/job/SerialNo/{serialNo}/Running");

            // Only non-empty lists are cached, so a serial with no running jobs queries the
            // service on every call. For example, if "A1" returns two jobs, they are stored under
            // "A1.RunningJobs" and calls within the next three minutes return them without any
            // HTTP request.
            if (jobs.Any())
            {
                this.CacheRunningJobs(serialNo, jobs);
            }
            return jobs;
        }

        /// <summary>
        /// Not cached and not cleared by job writes.
        /// </summary>
        public async Task<IEnumerable<string>> GetRunningDeviceJobUrisAsync(string serialNo)
        {
            return await this.ServiceClient.GetAsync<List<string>>($"api/job/SerialNo/{serialNo}/Running/Uris");
        }

        /// <summary>
        /// Builds the same key format as ClearRunningJobCache and CacheRunningJobs; the three must
        /// stay in step or entries will be missed.
        /// </summary>
        private bool TryGetCachedRunningJobs(string serialNo, out List<Job> cachedJobs)
        {
            var cacheKey = $"{serialNo}.RunningJobs";
            
            try
            {
                return this.memoryCache.TryGetValue(cacheKey, out cachedJobs);
            }
            catch (ObjectDisposedException ex)
            {
                this.logger.LogError(ex, "MemoryCache is disposed!");
                // A disposed cache reports a miss with an empty list, so the caller falls through
                // to the HTTP query.
                cachedJobs = new List<Job>();

                return false;
            }
        }

        private void CacheRunningJobs(string serialNo, List<Job> jobs)
        {
            var cacheKey = $"{serialNo}.RunningJobs";

            try
            {
                // Expiry is absolute, three minutes after storing. Changes made elsewhere are not
                // seen until then, unless a local create or update clears the entry first.
                this.memoryCache.Set(cacheKey, jobs, TimeSpan.FromMinutes(3));
            }
            catch(ObjectDisposedException ex)
            {
                this.logger.LogError(ex, "MemoryCache is disposed!");
            }
        }

        public async Task<byte[]> GetSEAttestationPublicKeyAsync(Guid deviceId)
        {
            // Uses the raw response so the public key can be read as bytes instead of being
            // deserialized.
            var response = await this.ServiceClient.GetAsync($"api/publickey/{deviceId}/SEAttestation");

            if (!response.IsSuccessStatusCode)
            {
                // A non-success status becomes a plain Exception that carries the status code and
                // reason phrase, not an HttpRequestException.
                throw new Exception($"Failed to get SEAttestationPublicKey from RWDevice service, StatusCode: {response.StatusCode} ReasonPhrase: {response.ReasonPhrase}");
            }

            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task<RWDevice> CreateDeviceAsync(string serialNumber, string batchCode, byte[] deviceTestReportBlob)
        {
            // An empty string throws ArgumentNullException too, not only null.
            if (string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentNullException(nameof(serialNumber));
            }

            if (string.IsNullOrEmpty(batchCode))
            {
                throw new ArgumentNullException(nameof(batchCode));
            }

            // The test report blob is the whole request body; serial number and batch code travel
            // as headers set in the callback below.
            var content = new ByteArrayContent(deviceTestReportBlob);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            var response = await this.ServiceClient.PostAsync(
                "api/device",
                content,
                request =>
                {
                    request.SetHeader("SerialNumber", serialNumber);
                    request.SetHeader("BatchCode", batchCode);

                    return Task.CompletedTask;
                });

            // Until success message is defined by the RWDevice service we check
            // the correctness of the request by the status code.
            response.EnsureSuccessStatusCode();

            // The body is read as an RWDevice only after a success status.
            return await response.ReadContentAsync<RWDevice>();
        }

        public async Task DeleteDeviceAsync(Guid id)
        {
            var response = await ServiceClient.DeleteAsync($"api/device/{id}");

            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// A plain typed post; the service's stored copy is returned.
        /// </summary>
        public async Task<IoTHubDetail> StoreIoTHubDetailAsync(IoTHubDetail iotHubDetail)
        {
            return await this
                       .ServiceClient
                       .PostAsync<IoTHubDetail>(
                           "api/IoTHub/Detail",
                           iotHubDetail);
        }

        /// <summary>
        /// The serial number is checked only inside SetSerialNumber, that is, when the service
        /// client runs the request callback.
        /// </summary>
        public async Task<byte[]> ProvisionDeviceAsync(string serialNumber, byte[] deviceProvisioningRequestBlob)
        {
            var content = new ByteArrayContent(deviceProvisioningRequestBlob);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            var response = await this.ServiceClient.PostAsync(
                "api/device/provisioning",
                content,
                request => SetSerialNumber(request, serialNumber));

            // Until success message is defined by the RWDevice service we check
            // the correctness of the request by the status code.
            response.EnsureSuccessStatusCode();

            // The provisioning response is returned as raw bytes and is not interpreted here.
            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task<byte[]> GetDeviceProvisioningAsync(string serialNumber)
        {
            var response = await this.ServiceClient.GetAsync(
                "api/device/provisioning",
                request => SetSerialNumber(request, serialNumber));

            // Until success message is defined by the RWDevice service we check
            // the correctness of the request by the status code.
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsByteArrayAsync();
        }

        /// <summary>
        /// Same header-and-status pattern as GetDeviceProvisioningAsync, against the flash
        /// encryption key route.
        /// </summary>
        public async Task<byte[]> GetDeviceFlashEncryptionKeyAsync(string serialNumber)
        {
            var response = await this.ServiceClient.GetAsync(
                "api/device/flashencryptionkey",
                request => SetSerialNumber(request, serialNumber));

            // Until success message is defined by the RWDevice service we check
            // the correctness of the request by the status code.
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task CloseDeviceAsync(string serialNumber)
        {
            // Issued as a GET; only the status code is checked and the body is not read.
            var response = await this
                               .ServiceClient
                               .GetAsync(
                                   "api/device/close",
                                    request => SetSerialNumber(request, serialNumber));

            response.EnsureSuccessStatusCode();
        }

        public async Task StoreTransponderBackupAsync(string serialNumber, TransponderBackup backup)
        {
            // The backup is checked before any request is built, while the serial number is
            // checked later in the callback.
            if (backup == null)
            {
                throw new ArgumentNullException(nameof(backup));
            }

            // The backup is serialized as a JSON body; the serial number goes in a header.
            var response = await ServiceClient
                .PostAsync(
                    "api/TransponderBackup",
                    JsonContent.FromObject(backup),
                    request => SetSerialNumber(request, serialNumber));

            response.EnsureSuccessStatusCode();
        }

        public async Task DeleteTransponderBackupAsync(string serialNumber, string transponderId)
        {
            if (string.IsNullOrEmpty(transponderId))
            {
                throw new ArgumentNullException(nameof(transponderId));
            }

            // No body is sent with the delete, only the serial number header.
            var response = await this
                               .ServiceClient
                               .DeleteAsync(
                                   $"api/TransponderBackup/{transponderId}",
                                   null,
                                   request => SetSerialNumber(request, serialNumber));

            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Not async, so the ArgumentNullException for transponderId is thrown straight to the
        /// caller rather than stored in the returned task.
        /// </summary>
        public Task<TransponderBackup> GetTransponderBackupAsync(string serialNumber, string transponderId)
        {
            if (string.IsNullOrEmpty(transponderId))
            {
                throw new ArgumentNullException(nameof(transponderId));
            }

            return this.ServiceClient.GetAsync<TransponderBackup>(
                $"api/TransponderBackup/{transponderId}",
                request => SetSerialNumber(request, serialNumber));
        }

        /// <summary>
        /// Matches the request-callback shape used by the service client, so it returns a completed
        /// task after setting the header synchronously.
        /// </summary>
        private static Task SetSerialNumber(HttpRequestMessage request, string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentNullException(nameof(serialNumber));
            }

            request.SetHeader("SerialNumber", serialNumber);

            return Task.CompletedTask;
        }

        /// <summary>
        /// The device id is part of the route; no header is needed.
        /// </summary>
        public Task<ProductLifetime> GetProductLifetimeAsync(Guid deviceId)
        {
            return this.ServiceClient.GetAsync<ProductLifetime>($"api/Device/{deviceId}/ProductLifetime");
        }

        /// <summary>
        /// The query keys come from nameof, so renaming the parameters changes the query names the
        /// service receives.
        /// </summary>
        public async Task<IEnumerable<Entitlement>> GetEntitlementsAsync(Transponder transponder, string serial)
        {
            Guard.Against.EnumOutOfRange(transponder, nameof(transponder));
            Guard.Against.NullOrEmpty(serial, nameof(serial));

            var route = "api/billing/entitlements";

            // The transponder enum is sent by its name via ToString, not by its numeric value.
            var queryParams = new Dictionary<string, string>
                              {
                                  { nameof(transponder), transponder.ToString() },
                                  { nameof(serial), serial },
                              };

            var uri = UriHelper.MakeUriWithQuery(route, queryParams);

            // Wrapping the result in a HashSet removes duplicates by Entitlement's own equality;
            // the order of the returned items is not kept.
            return new HashSet<Entitlement>(await this.ServiceClient.GetAsync<IEnumerable<Entitlement>>(uri));
        }

        public async Task RegisterReceiptAsync(Guid jobId, Transponder transponder, string serial, Receipt receipt)
        {
            // The Ardalis guard for Guid rejects Guid.Empty as well.
            Guard.Against.NullOrEmpty(jobId, nameof(jobId));
            Guard.Against.EnumOutOfRange(transponder, nameof(transponder));
            Guard.Against.NullOrEmpty(serial, nameof(serial));
            Guard.Against.Null(receipt, nameof(receipt));

            var route = "api/billing/receipt";

            // The job id, transponder name and serial go in the query string; the receipt is the
            // JSON body.
            var queryParams = new Dictionary<string, string>
                              {
                                  { nameof(jobId), jobId.ToString() },
                                  { nameof(transponder), transponder.ToString() },
                                  { nameof(serial), serial },
                              };

            var uri = UriHelper.MakeUriWithQuery(route, queryParams);
            var content = JsonContent.FromObject(receipt);

            // The response is not checked or read, unlike the EnsureSuccessStatusCode calls
            // elsewhere.
            await this.ServiceClient.PostAsync(uri, content);
        }

        public async Task<byte[]> GetLatestDfuPackageAsync(string serialNumber)
        {
            var response = await this.ServiceClient.GetAsync(
                "api/dfu/latest/package",
                request => SetSerialNumber(request, serialNumber));

            // Until success message is defined by the RWDevice service we check
            // the correctness of the request by the status code.
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsByteArrayAsync();
        }

        /// <summary>
        /// The requested version is placed in the route; the serial number still goes in a header.
        /// </summary>
        public async Task<byte[]> GetDfuPackageAsync(string serialNumber, uint version)
        {
            var response = await this.ServiceClient.GetAsync(
                $"api/dfu/{version}/package",
                request => SetSerialNumber(request, serialNumber));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task<byte[]> DownloadFactoryDfuPackageAsync(string serialNumber)
        {
            var response = await this.ServiceClient.GetAsync(
                "api/dfu/factory",
                request => SetSerialNumber(request, serialNumber));

            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }

        /// <summary>
        /// Sent as an octet-stream body with no serial number header.
        /// </summary>
        public async Task<DfuImage> UploadDfuPackageAsync(byte[] package)
        {
            var content = new ByteArrayContent(package);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            var response = await this.ServiceClient.PostAsync(
                "api/dfu",
                content);

            response.EnsureSuccessStatusCode();

            // The response is read as a string and parsed with Newtonsoft after the status check,
            // instead of through the service client's typed reader.
            return JsonConvert.DeserializeObject<DfuImage>(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// The latest version number comes back as a bare uint.
        /// </summary>
        public Task<uint> GetLatestDfuPackageVersionAsync()
        {
            return this.ServiceClient.GetAsync<uint>("api/dfu/latest/version");
        }

        public Task<List<uint>> GetAvailableDfuVersionsAsync()
        {
            return this.ServiceClient.GetAsync<List<uint>>("api/dfu/availableversions");
        }

        /// <summary>
        /// The same route serves both reading this token with GET and saving a result token with
        /// PATCH below.
        /// </summary>
        public async Task<string> GetScaActionTokenAsync(string serialNo)
        {
            var route = $"api/billing/{serialNo}/sca-token";
            return await this.ServiceClient.GetAsync<string>(route);
        }

        public async Task SaveScaResultTokenAsync(string serialNo, string token)
        {
            var route = $"api/billing/{serialNo}/sca-token";

            // The anonymous object gives the JSON body a single ResultToken property.
            var json = new 
            {
                ResultToken = token
            };

            // The typed result is deserialized as object and discarded.
            await this.ServiceClient.PatchAsync<object>(route, json);
        }

        public async Task<List<JobStatisticsReport>> GetJobStatsticsReportAsync()
        {
            var route = "api/job/job-statistics-report";
            return await this.ServiceClient.GetAsync<List<JobStatisticsReport >>(route);
        }

        public async Task<int> GetActiveCloningFlowJobs()
        {
            // Returns a count from the service, not a list of jobs.
            var route = "api/job/active-cloning-flow-jobs";
            return await this.ServiceClient.GetAsync<int>(route);
        }

        public async Task<List<RWDevice>> GetDeviceDetailsUsingDeviceIds(List<Guid> deviceIds)
        {
            try 
            { 
                // The device ids are posted as the body, so a large list does not lengthen the
                // URL.
                return await this.ServiceClient.PostAsync<List<RWDevice>>("api/Device/deviceIds", deviceIds);

            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }
    }
}
