// Stand-in for the MyKeysPro API: the branches come from Data/branches.json, the device registrations
// are kept in memory.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using RenraRa.AllaBex.RWxCommon.Extensions;

namespace RenraRa.AllaBex.Stubs
{
    public static class MyKeysProRoutes
    {
        public static void MapMyKeysPro(this WebApplication app)
        {
            var file = Path.Combine(app.Environment.ContentRootPath, "Data", "branches.json");
            var branches = JsonSerializer.Deserialize<List<Branch>>(File.ReadAllText(file), JsonSerializerOptions.Web);
            var registrations = new ConcurrentDictionary<Guid, Registration>();

            app.MapGet("/api/branches", () => branches);

            app.MapPost("/api/branches/device/registration", (Registration registration) =>
            {
                if (!branches.Any(b => b.Id == registration.BranchId))
                {
                    return Results.Problem($"Branch {registration.BranchId} does not exist.", statusCode: StatusCodes.Status400BadRequest);
                }
                if (!registrations.TryAdd(registration.SerialNo.RWxDeviceId(), registration))
                {
                    return Results.Problem($"Device {registration.SerialNo} is already registered.", statusCode: StatusCodes.Status400BadRequest);
                }
                return Results.Ok();
            });

            app.MapGet("/api/branches/device/{deviceId:guid}/isregistered", (Guid deviceId) => registrations.ContainsKey(deviceId));
        }

        private record Branch(Guid Id, string Name);

        private record Registration(Guid BranchId, Guid ProductTypeId, string SerialNo);
    }
}
