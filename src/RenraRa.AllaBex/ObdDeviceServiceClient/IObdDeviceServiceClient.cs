/*
 * Declares the asynchronous operations callers use against the OBD device service: looking up and
 * creating devices, reading and storing production test results, fetching key bytes, firmware
 * metadata and firmware files, and ImmoBlock lists. Firmware calls come in pairs, an info call
 * returning FirmwareFileInfo and a file call returning raw bytes, per target: production,
 * bootloader by product type, application and ESP32 by serial number.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RenraRa.AllaBex.ObdDeviceService.Models;
using RenraRa.AllaBex.ObdDeviceService.Models.Firmware;
using ImmoBlock = RenraRa.AllaBex.ObdDeviceService.Models.ImmoBlocks.ImmoBlock;

namespace RenraRa.AllaBex.ObdDeviceServiceClient
{
    public interface IObdDeviceServiceClient
    {
        Task<bool> CheckConnectionAsync();

        /// <summary>
        /// Returns null when no device matches the production id, rather than throwing.
        /// </summary>
        Task<ObdDevice> GetDeviceFromProductionId(Guid productionId);
        Task<ObdDevice> GetObdDeviceAsync(Guid id);
        Task<ObdDevice> GetObdDeviceAsync(string serialNo);
        Task<ObdDevice> CreateDeviceAsync(ObdDevice device);
        Task<ObdDevice> UpdateDeviceTypeAsync(ObdDeviceTypeUpdate deviceTypeUpdate);
        /// <summary>
        /// When stationNumber is null, no station filter is sent and results for every station may
        /// come back.
        /// </summary>
        Task<List<ProductionTestResult>> GetProductionTestResultsAsync(Guid productionId, int? stationNumber = null);
        Task StoreProductionTestResultAsync(ProductionTestResult result);
        Task<byte[]> GetAesKeysAsync(string serialNo);

        Task<FirmwareFileInfo> GetProductionFirmwareInfoAsync();
        Task<byte[]> GetProductionFirmwareFileAsync();

        Task<FirmwareFileInfo> GetBootloaderFirmwareInfoAsync(string productType);
        Task<byte[]> GetBootloaderFirmwareFileAsync(string productType);

        Task<FirmwareFileInfo> GetApplicationFirmwareInfoAsync(string serialNo);
        Task<byte[]> GetApplicationFirmwareFileAsync(string serialNo);
        Task<byte[]> GetApplicationFirmwareSignatureAsync(string serialNo);

        Task<List<FirmwareFileInfo>> GetESP32FirmwareInfoAsync(string serialNo);
        Task<byte[]> GetESP32FirmwareFileAsync(string serialNo, string fileName);

        /// <summary>
        /// Both arguments become path segments of the request, so neither may be empty.
        /// </summary>
        Task<List<ImmoBlock>> GetDeviceTransponderImmoBlocksAsync(string gulliverDeviceSerialNumber, string transponderId);
    }
}
