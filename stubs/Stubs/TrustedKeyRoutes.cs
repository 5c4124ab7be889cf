// Stand-in for the RW trusted key service: an environment and a root P-256 key made at start sign the
// SHA-256 hashes posted to them (signature r | s) and hand out their public points (X | Y); a WiFi channel
// key is made for each device on its first request and kept in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace RenraRa.AllaBex.Stubs
{
    public static class TrustedKeyRoutes
    {
        public static void MapTrustedKey(this WebApplication app)
        {
            var keys = new Dictionary<string, ECDsa>(StringComparer.OrdinalIgnoreCase)
            {
                ["Environment"] = ECDsa.Create(ECCurve.NamedCurves.nistP256),
                ["Root"] = ECDsa.Create(ECCurve.NamedCurves.nistP256)
            };
            var channelKeys = new ConcurrentDictionary<Guid, byte[]>();

            app.MapGet("/api/EphemeralKey/{deviceId:guid}/ChannelKeys/WiFi", (Guid deviceId) =>
                Results.Bytes(channelKeys.GetOrAdd(deviceId, _ => RandomNumberGenerator.GetBytes(32))));

            app.MapGet("/api/PublicKey/{name:regex(^(Environment|Root)$)}", (string name) =>
            {
                var q = keys[name].ExportParameters(false).Q;
                return Results.Bytes(q.X.Concat(q.Y).ToArray());
            });

            // The body is the HSMSigningRequest: the SHA-256 hash of the data to sign.
            app.MapPost("/api/Sign/{name:regex(^(Environment|Root)$)}", async (string name, HttpRequest request) =>
            {
                using var body = new MemoryStream();
                await request.Body.CopyToAsync(body);
                return body.Length != 32
                    ? Results.Problem("The signing request is not a SHA-256 hash.", statusCode: StatusCodes.Status400BadRequest)
                    : Results.Bytes(keys[name].SignHash(body.ToArray()));
            });
        }
    }
}
