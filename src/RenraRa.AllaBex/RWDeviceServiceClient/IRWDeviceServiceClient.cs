using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using RenraRa.AllaBex.Payments.Model;
using RenraRa.AllaBex.RWDeviceService.DomainModels.Billing;
using RenraRa.AllaBex.RWDeviceService.DomainModels.Device;
using RenraRa.AllaBex.RWDeviceService.DomainModels.Jobs;
using RenraRa.AllaBex.RWDeviceService.DomainModels.Reports;
using RenraRa.AllaBex.RWDeviceService.DomainModels.Software;
using RenraRa.AllaBex.RWDeviceService.DomainModels.Transponder;
namespace RenraRa.AllaBex.RWDeviceServiceClient
{
    /// <summary>
    /// Client for accessing the RWDevice Service API.
    /// </summary>
    public interface IRWDeviceServiceClient
    {
        #region Billing

        /// <summary>
        /// Previews the purchasing.
        /// </summary>
        /// <returns>The preview receipt.</returns>
        Task<Receipt> PreviewPurchaseAsync(string serialNo, PurchaseOrder po);

        /// <summary>
        /// Preauthorizes the payment.
        /// </summary>
        Task<string> AuthorizePaymentAsync(string serialNo, PurchaseOrder po);

        /// <summary>
        /// Captures the payment.
        /// </summary>
        /// <param name="authCode">The authorization code.</param>
        /// <returns>The receipt of the operation.</returns>
        Task<Receipt> CapturePaymentAsync(string authCode);

        /// <summary>
        /// Collects the payment.
        /// </summary>
        /// <returns>The receipt of the operation.</returns>
        Task<Receipt> CollectPaymentAsync(string serialNumber, PurchaseOrder po);

        /// <summary>
        /// Cancels the payment.
        /// </summary>
        /// <param name="authCode">The authorization code.</param>
        Task CancelPaymentAsync(string authCode);

        /// <summary>
        /// Refunds the payment.
        /// </summary>
        /// <param name="invoiceNumber">The invoice number.</param>
        /// <returns>The refund receipt.</returns>
        Task<Receipt> RefundPaymentAsync(string invoiceNumber);
        #endregion

        /// <summary>
        /// Gets all current entitlements of the specified transponder and product target.
        /// </summary>
        /// <returns>The remaining credits.</returns>
        Task<IEnumerable<Entitlement>> GetEntitlementsAsync(Transponder transponder, string serial);



        /// <summary>
        /// Registers the receipt.
        /// </summary>
        Task RegisterReceiptAsync(Guid jobId, Transponder transponder, string serial, Receipt receipt);

        /// <summary>
        /// Creates the job.
        /// </summary>
        /// <returns>The job.</returns>
        Task<Job> CreateJobAsync(Job job);

        /// <summary>
        /// Updates the job.
        /// </summary>
        /// <returns>The updated job.</returns>
        Task<Job> UpdateJobAsync(Job job);

        /// <summary>
        /// Gets the job.
        /// </summary>
        /// <param name="id">The job identifier.</param>
        /// <returns>The queued job - or <c>null</c> if not found.</returns>
        Task<Job?> GetJobAsync(Guid id);

        /// <summary>
        /// Gets the job operations.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <returns>A collection of all operations belonging to the specified job.</returns>
        Task<IEnumerable<JobOperation>> GetJobOperationsAsync(Guid jobId);

        /// <summary>
        /// Gets all running jobs for the identifed device (given by RWDevice-ID).
        /// </summary>
        /// <returns>All jobs for the device.</returns>
        Task<IEnumerable<Job>> GetDeviceJobsAsync(Guid deviceId);

        /// <summary>
        /// Gets all running jobs for the identified device (given by serial number).
        /// </summary>
        /// <returns>All jobs for the device.</returns>
        Task<IEnumerable<Job>> GetDeviceJobsAsync(string serialNo);

        /// <summary>
        /// Gets the running jobs of all devices.
        /// </summary>
        Task<IEnumerable<Job>> GetAllRunningJobsAsync();

        /// <summary>
        /// Gets the running jobs of a specific device.
        /// </summary>
        Task<IEnumerable<Job>> GetRunningDeviceJobsAsync(string serialNo, bool ignoreCache = false);

        /// <summary>
        /// Gets all running jobs for the identified device (given by serial number).
        /// </summary>
        /// <returns>The URIs of all running jobs.</returns>
        Task<IEnumerable<string>> GetRunningDeviceJobUrisAsync(string serialNo);

        #region Device

        /// <summary>
        /// Gets the public key of the specified device.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>The devices public key to proof the attestation. If the public key is not known <c>null</c> is returned.</returns>
        Task<byte[]?> GetSEAttestationPublicKeyAsync(Guid deviceId);

        /// <summary>
        /// Stores a new device to the project (server side).
        /// </summary>
        /// <param name="serialNumber">SerialNumber of the RWDevice.</param>
        /// <param name="batchCode">Batch code of the new device.</param>
        /// <param name="deviceTestReportBlob">The device test report blob.</param>
        /// <returns>Details information about the new device as <see cref="RWDevice" /></returns>
        Task<RWDevice> CreateDeviceAsync(string serialNumber, string batchCode, byte[] deviceTestReportBlob);

        /// <summary>
        /// Deletes the device in the database.
        /// </summary>
        /// <param name="id">The device identifier.</param>
        Task DeleteDeviceAsync(Guid id);

        /// <summary>
        /// Stores the I/O t haub detail.
        /// </summary>
        /// <param name="iotHubDetail">The I/O t haub detail.</param>
        /// <returns>The created I/O Hub detail entry.</returns>
        Task<IoTHubDetail> StoreIoTHubDetailAsync(IoTHubDetail iotHubDetail);

        /// <summary>
        /// Gets the device provisioning information.
        /// </summary>
        /// <param name="serialNumber">Serial Number of the device.</param>
        /// <param name="deviceProvisioningRequestBlob">ProvisioningRequest for the device from IoTHub created by ProvisioningTool.</param>
        /// <returns>Encrypted ProvisioningResponse with Device_ID, PrimaryKey and Secondary key of Cleaning App.</returns>
        Task<byte[]> ProvisionDeviceAsync(string serialNumber, byte[] deviceProvisioningRequestBlob);


        /// <summary>
        /// Gets the IoTDeviceProvisioningResponse
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        Task<byte[]> GetDeviceProvisioningAsync(string serialNumber);

        /// <summary>
        /// Closes the electronic journal of the device in order to assure a valid accurancy of all data.
        /// </summary>
        /// <param name="serialNumber">The serial number of the device.</param>
        Task CloseDeviceAsync(string serialNumber);

        /// <summary>
        /// Stores the transponder backup.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="backup">The backup.</param>
        Task StoreTransponderBackupAsync(string serialNumber, TransponderBackup backup);

        /// <summary>
        /// Deletes the transponder backup.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="transponderId">Scptum Transponder ID.</param>
        Task DeleteTransponderBackupAsync(string serialNumber, string transponderId);

        /// <summary>
        /// Gets the transponder backup.
        /// </summary>
        /// <returns>The backup of the specified transponder if exists - otherwise <c>null</c>.</returns>
        Task<TransponderBackup?> GetTransponderBackupAsync(string serialNumber, string transponderId);

        /// <summary>
        /// Gets the Devices product lifetime statistics.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>The lifetime statistics or <c>null</c> if the device id is unknown.</returns>
        Task<ProductLifetime?> GetProductLifetimeAsync(Guid deviceId);

        /// <summary>
        /// Gets the device flash encryption key.
        /// </summary>
        /// <param name="serialNumber">SerialNumber of the RWDevice.</param>
        /// <returns>The key or <c>null</c> if not found.</returns>
        Task<byte[]?> GetDeviceFlashEncryptionKeyAsync(string serialNumber);
        #endregion

        #region Software

        /// <summary>
        /// Gets the latest dfu package for the specific device type
        /// Calling with an empty serial number will return the latest public
        /// package available.
        /// </summary>
        /// <param name="serialNumber">The device serial.</param>
        /// <returns>
        ///   The package.
        /// </returns>
        Task<byte[]?> GetLatestDfuPackageAsync(string serialNumber);

        /// <summary>
        ///   Gets the specific dfu package for the specific device type.
        ///   Calling with an empty serial number will return the latest public
        ///   package available.
        /// </summary>
        /// <param name="serialNumber">The device serialNumber.</param>
        /// <param name="version">The version.</param>
        /// <returns>
        ///   The package.
        /// </returns>
        Task<byte[]?> GetDfuPackageAsync(string serialNumber, uint version);

        /// <summary>
        /// Downloads the new full factory DFU package.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <returns>A byte array containing the factory DFU package. <c>null</c> if no package was found</returns>
        Task<byte[]?> DownloadFactoryDfuPackageAsync(string serialNumber);
        
        /// <summary>Uploads the DFU package.</summary>
        /// <param name="package">The DFU package.</param>
        Task<DfuImage> UploadDfuPackageAsync(byte[] package);

        /// <summary>
        /// Gets the latest version number of the DFU package
        /// </summary>
        /// <returns>Latest public available DFU package</returns>
        Task<uint> GetLatestDfuPackageVersionAsync();

        /// <summary>
        /// Gets the list of Public DFU versions
        /// </summary>
        /// <returns>List of Public DFU versions</returns>
        Task<List<uint>> GetAvailableDfuVersionsAsync();
        #endregion

        /// <summary>
        /// Gets the SCA action token.
        /// </summary>
        Task<string> GetScaActionTokenAsync(string serialNo);

        /// <summary>
        /// Saves the SCA result token.
        /// </summary>
        Task SaveScaResultTokenAsync(string serialNo, string token);

        /// <summary>
        /// Gets the Job Statistics Report
        /// </summary>
        Task<List<JobStatisticsReport>> GetJobStatsticsReportAsync();

        /// <summary>
        /// Gets the count of cloning flow jobs which are currently in pending Data Exchange/ Finialize Job state.
        /// </summary>
        Task<int> GetActiveCloningFlowJobs();

        /// <summary>
        /// Gets the device details using device Id .
        /// </summary>
        Task<List<RWDevice>> GetDeviceDetailsUsingDeviceIds(List<Guid> deviceIds);

    }
}
