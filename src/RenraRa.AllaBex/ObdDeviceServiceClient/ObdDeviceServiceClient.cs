/*
 * Implements IObdDeviceServiceClient by turning each call into a relative HTTP request through the
 * inherited ServiceClient. Every method therefore depends on the base address and handlers
 * configured for that client. Typed reads deserialize straight into models. Of these, only the
 * three device lookups turn a NotFound ApiException into null; the others add no handling of their
 * own. Binary reads and the test-result upload work on the raw response and check its status
 * before using it. No state is kept between calls beyond the shared ServiceClient.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using RenraRa.AllaBex.ObdDeviceService.Models;
using RenraRa.AllaBex.ObdDeviceService.Models.Firmware;
using ImmoBlock = RenraRa.AllaBex.ObdDeviceService.Models.ImmoBlocks.ImmoBlock;
using RenraRa.AllaBex.ServiceModel.ServiceClient;
using RenraRa.AllaBex.ServiceModel.ServiceClient.Api;

namespace RenraRa.AllaBex.ObdDeviceServiceClient
{
    public class ObdDeviceServiceClient : ApiClient, IObdDeviceServiceClient
    {
        public ObdDeviceServiceClient(IServiceClient serviceClient) : base(serviceClient)
        { }

        public async Task<bool> CheckConnectionAsync()
        {
            // Success is judged from the status code alone, and the heartbeat body is never read.
            var response = await ServiceClient.GetAsync("api/HeartBeat");
            return response.IsSuccessStatusCode;
        }

        public async Task<ObdDevice> GetDeviceFromProductionId(Guid productionId)
        {
            try {
                return await ServiceClient.GetAsync<ObdDevice>($"api/ObdDevice/ProductionId/{productionId}");
            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound) {
                // Only a NotFound ApiException becomes null, which lets callers test for a missing
                // device; any other exception fails the filter and propagates.
                return null;
            }
        }

        public async Task<ObdDevice> GetObdDeviceAsync(Guid id)
        {
            try {
                // Same null-on-NotFound rule, with the Guid written in its default hyphenated
                // form.
                return await ServiceClient.GetAsync<ObdDevice>($"api/ObdDevice/{id}");
            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound) {
                return null;
            }
        }

        public async Task<ObdDevice> GetObdDeviceAsync(string serialNo)
        {
            try {
                return await ServiceClient.GetAsync<ObdDevice>("api/ObdDevice/" + serialNo);
            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound) {
                return null;
            }
        }

        public Task<ObdDevice> CreateDeviceAsync(ObdDevice device)
        {
            // Returns the device deserialized from the response, not the instance passed in, and
            // has no NotFound handling.
            return ServiceClient.PostAsync<ObdDevice>("api/ObdDevice", device);
        }

        public Task<ObdDevice> UpdateDeviceTypeAsync(ObdDeviceTypeUpdate deviceTypeUpdate)
        {
            // The URL carries no device id, so the body alone says which device to change.
            return ServiceClient.PatchAsync<ObdDevice>( "api/ObdDevice/Type", deviceTypeUpdate);
        }

        public async Task<List<ProductionTestResult>> GetProductionTestResultsAsync(Guid productionId, int? stationNumber = null)
        {
            string url = $"api/ProductionTest/{productionId}";
            // Example: stationNumber 3 gives api/ProductionTest/{productionId}?stationNumber=3,
            // and null leaves the path without a query string.
            if (stationNumber != null) {
                url += $"?stationNumber={stationNumber}";
            }

            return await ServiceClient.GetAsync<List<ProductionTestResult>>(url);
        }

        public async Task StoreProductionTestResultAsync(ProductionTestResult result)
        {
            // Unlike CreateDeviceAsync, the body is built explicitly and only the status matters;
            // nothing is read back.
            var response = await ServiceClient.PostAsync("api/ProductionTest", JsonContent.FromObject(result));
            // Throws on a non-success status, so a rejected result is never silently dropped.
            response.EnsureSuccessStatusCode();
        }

        public async Task<byte[]> GetAesKeysAsync(string serialNo)
        {
            var response = await ServiceClient.GetAsync($"api/ObdDevice/Keys/{serialNo}");
            // Checking first keeps an error response body from being returned as key bytes; the
            // same pattern guards every binary download below.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task<FirmwareFileInfo> GetProductionFirmwareInfoAsync()
        {
            return await ServiceClient.GetAsync<FirmwareFileInfo>("api/Firmware/Production/Info");
        }

        public async Task<byte[]> GetProductionFirmwareFileAsync()
        {
            var response = await ServiceClient.GetAsync("api/Firmware/Production");
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task<FirmwareFileInfo> GetBootloaderFirmwareInfoAsync(string productType)
        {
            return await ServiceClient.GetAsync<FirmwareFileInfo>($"api/Firmware/Bootloader/{productType}/Info");
        }

        public async Task<byte[]> GetBootloaderFirmwareFileAsync(string productType)
        {
            var response = await ServiceClient.GetAsync($"api/Firmware/Bootloader/{productType}");
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task<FirmwareFileInfo> GetApplicationFirmwareInfoAsync(string serialNo)
        {
            return await ServiceClient.GetAsync<FirmwareFileInfo>($"api/Firmware/Application/{serialNo}/Info");
        }

        public async Task<byte[]> GetApplicationFirmwareFileAsync(string serialNo)
        {
            var response = await ServiceClient.GetAsync($"api/Firmware/Application/{serialNo}");
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task<byte[]> GetApplicationFirmwareSignatureAsync(string serialNo)
        {
            var response = await ServiceClient.GetAsync($"api/Firmware/Application/{serialNo}/Signature");
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task<List<FirmwareFileInfo>> GetESP32FirmwareInfoAsync(string serialNo)
        {
            // Unlike the other info calls, this returns a list rather than a single
            // FirmwareFileInfo.
            return await ServiceClient.GetAsync<List<FirmwareFileInfo>>($"api/Firmware/ESP32/{serialNo}/Info");
        }

        public async Task<byte[]> GetESP32FirmwareFileAsync(string serialNo, string fileName)
        {
            // The path puts fileName before serialNo, the reverse of the parameter order; serialNo
            // "A1" with fileName "app.bin" requests api/Firmware/ESP32/app.bin/A1.
            var response = await ServiceClient.GetAsync($"api/Firmware/ESP32/{fileName}/{serialNo}");
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task<List<ImmoBlock>> GetDeviceTransponderImmoBlocksAsync(
            string gulliverDeviceSerialNumber,
            string transponderId)
        {
            // Example: device "D1" and transponder "T9" request api/ImmoBlock/D1/T9.
            return await ServiceClient.GetAsync<List<ImmoBlock>>($"api/ImmoBlock/{gulliverDeviceSerialNumber}/{transponderId}");
        }

    }
}
