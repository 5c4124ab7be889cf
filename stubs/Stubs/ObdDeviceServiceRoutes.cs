// Stand-in for the OBD device service: devices created by POST api/ObdDevice (each given its DeviceId), their
// AES keys, production test results and immobiliser blocks are kept in memory; firmware files come from the
// folder given by the ObdDevice:FirmwareFolder setting: Production/, Bootloader/{productType}/,
// Application/{productType}/ (its signature beside it as <file>.sig) and ESP32/{productType}/, the first
// file by name of each, its version being the part of its name after the last '_' (e.g. app_1.4.2.bin).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace RenraRa.AllaBex.Stubs
{
    public static class ObdDeviceServiceRoutes
    {
        public static void MapObdDeviceService(this WebApplication app)
        {
            var folder = app.Configuration["ObdDevice:FirmwareFolder"];
            var devices = new ConcurrentDictionary<Guid, Device>();
            var keys = new ConcurrentDictionary<Guid, byte[]>();
            var testResults = new ConcurrentQueue<JsonObject>();
            var immoBlocks = new ConcurrentDictionary<(Guid, string), ImmoBlock>();

            Device BySerial(string serialNo) => devices.Values.FirstOrDefault(d => d.SerialNo == serialNo);
            IResult Found(object item) => item == null ? Results.NotFound() : Results.Ok(item);
            IResult Send(string file) => file == null ? Results.NotFound() : Results.File(file, "application/octet-stream");
            IResult Info(string file) => file == null ? Results.NotFound() : Results.Ok(InfoOf(file));
            IEnumerable<string> Firmware(string kind, string productType = "")
            {
                var dir = folder == null || productType == null ? null : Path.Combine(folder, kind, productType);
                return Directory.Exists(dir) ? Directory.GetFiles(dir).Where(f => Path.GetExtension(f) != ".sig").Order() : [];
            }
            IEnumerable<string> DeviceFirmware(string kind, string serialNo) => Firmware(kind, BySerial(serialNo)?.ProductType);

            app.MapGet("/api/HeartBeat", () => Results.Ok());

            app.MapPost("/api/ObdDevice", (Device device) =>
            {
                device = device with { DeviceId = Guid.NewGuid() };
                devices[device.DeviceId.Value] = device;
                return device;
            });
            app.MapGet("/api/ObdDevice/{id:guid}", (Guid id) => Found(devices.GetValueOrDefault(id)));
            app.MapGet("/api/ObdDevice/{serialNo}", (string serialNo) => Found(BySerial(serialNo)));
            app.MapGet("/api/ObdDevice/ProductionId/{productionId:guid}", (Guid productionId) =>
                Found(devices.Values.FirstOrDefault(d => d.ProductionId == productionId)));
            app.MapPatch("/api/ObdDevice/Type", (Device update) =>
            {
                var device = devices.Values.FirstOrDefault(d => d.ProductionId == update.ProductionId && d.SerialNo == update.SerialNo);
                if (device == null)
                {
                    return Results.NotFound();
                }
                device = devices[device.DeviceId.Value] = device with { ProductType = update.ProductType, Variant = update.Variant };
                return Results.Ok(device);
            });
            app.MapGet("/api/ObdDevice/Keys/{serialNo}", (string serialNo) => BySerial(serialNo) is Device device
                ? Results.Bytes(keys.GetOrAdd(device.DeviceId.Value, _ => RandomNumberGenerator.GetBytes(32)))
                : Results.NotFound());

            app.MapPost("/api/ProductionTest", (JsonObject result) => testResults.Enqueue(result));
            app.MapGet("/api/ProductionTest/{productionId:guid}", (Guid productionId, int? stationNumber) =>
                testResults.Where(r => r["ProductionId"].GetValue<Guid>() == productionId &&
                    (stationNumber == null || r["StationNumber"].GetValue<int>() == stationNumber)));

            app.MapGet("/api/Firmware/Production/Info", () => Info(Firmware("Production").FirstOrDefault()));
            app.MapGet("/api/Firmware/Production", () => Send(Firmware("Production").FirstOrDefault()));
            app.MapGet("/api/Firmware/Bootloader/{productType}/Info", (string productType) =>
                Info(Firmware("Bootloader", productType).FirstOrDefault()));
            app.MapGet("/api/Firmware/Bootloader/{productType}", (string productType) =>
                Send(Firmware("Bootloader", productType).FirstOrDefault()));
            app.MapGet("/api/Firmware/Application/{serialNo}/Info", (string serialNo) =>
                Info(DeviceFirmware("Application", serialNo).FirstOrDefault()));
            app.MapGet("/api/Firmware/Application/{serialNo}", (string serialNo) =>
                Send(DeviceFirmware("Application", serialNo).FirstOrDefault()));
            app.MapGet("/api/Firmware/Application/{serialNo}/Signature", (string serialNo) =>
                Send(DeviceFirmware("Application", serialNo).Select(f => f + ".sig").FirstOrDefault(File.Exists)));
            app.MapGet("/api/Firmware/ESP32/{serialNo}/Info", (string serialNo) => BySerial(serialNo) == null
                ? Results.NotFound()
                : Results.Ok(DeviceFirmware("ESP32", serialNo).Select(InfoOf)));
            app.MapGet("/api/Firmware/ESP32/{fileName}/{serialNo}", (string fileName, string serialNo) =>
                Send(DeviceFirmware("ESP32", serialNo).FirstOrDefault(f => Path.GetFileName(f) == fileName)));

            // One block a device and transponder, made on its first request: an ID88 block for the ID88 variant,
            // else an ID47/ID49 one, with a new AES-128 key, valid for a day.
            app.MapGet("/api/ImmoBlock/{serialNo}/{transponderId}", (string serialNo, string transponderId) =>
            {
                var device = BySerial(serialNo);
                if (device == null)
                {
                    return Results.NotFound();
                }
                var block = immoBlocks.GetOrAdd((device.DeviceId.Value, transponderId), _ => new ImmoBlock(
                    Guid.NewGuid(), DateTimeOffset.UtcNow, device.DeviceId.Value,
                    device.Variant?.Contains("ID88") == true ? "ID88ImmoBlock" : "ID47AndID49ImmoBlock",
                    DateTimeOffset.UtcNow.AddDays(1), [transponderId], RandomNumberGenerator.GetBytes(16)));
                return Results.Ok(new[] { block });
            });
        }

        private static object InfoOf(string file) => new
        {
            Name = Path.GetFileName(file),
            Version = Path.GetFileNameWithoutExtension(file).Split('_').Last(),
            MD5 = MD5.HashData(File.ReadAllBytes(file))
        };

        private record Device(
            Guid? DeviceId, string SerialNo, string ProductType, string Variant, Guid ProductionId, bool? AesKeysLoaded,
            bool? Stm32BootloaderDisabled, string ReleaseBootloaderVersion, string ReleaseApplicationVersion, bool VidPidProgrammed);

        private record ImmoBlock(
            Guid Id, DateTimeOffset CreatedAt, Guid ObdDeviceId, string Type, DateTimeOffset ExpiresAt,
            List<string> TransponderIds, byte[] Data);
    }
}
