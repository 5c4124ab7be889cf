/*
 * Fetches key material from a remote key service through ServiceClient and keeps it in an injected
 * IMemoryCache so that repeat calls skip the network. The WiFi channel key lookup and both
 * public-key lookups check the cache first. On a miss they store the response body under a fixed
 * string key and then return it. The signing calls post conditioned data and return the response
 * bytes without caching. A non-success status throws before anything is cached, so a failed call
 * never leaves an entry behind.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using RenraRa.AllaBex.GulliverSecurity.Helpers;

using Microsoft.Extensions.Caching.Memory;

using RenraRa.AllaBex.ServiceModel.ServiceClient;
using RenraRa.AllaBex.ServiceModel.ServiceClient.Api;

namespace RenraRa.AllaBex.RWTrustedKeyServiceClient
{
    public class RWTrustedKeyServiceClient : ApiClient, IRWTrustedKeyServiceClient
    {
        /// <summary>
        /// All three cached lookups share this cache, and their entries are told apart only by the
        /// string keys built in each method.
        /// </summary>
        private readonly IMemoryCache cache;

        public RWTrustedKeyServiceClient(IServiceClient serviceClient, IMemoryCache cache) : base(serviceClient)
        {
            this.cache = cache;
        }

        public async Task<byte[]> GetWiFiChannelKey(Guid deviceId, bool ignoreCache = false)
        {
            // The key embeds the Guid, so each device gets its own entry and one device's channel
            // key is never returned for another.
            var cacheIdentifier = $"DerivedKey.ChannelKey.WiFi.{deviceId}";

            // With ignoreCache set, the lookup is skipped, but the fresh result is still written
            // below and replaces any existing entry for this device.
            if (!ignoreCache && cache.TryGetValue(cacheIdentifier, out byte[] channelKey))
            {
                return channelKey;
            }

            var response = await ServiceClient.GetAsync($"api/EphemeralKey/{deviceId}/ChannelKeys/WiFi");

            if (!response.IsSuccessStatusCode)
            {
                 // Unlike the other methods, this one does not read the response body into the
                 // message; it reports only the status code.
                 throw new HttpRequestException($"Unable to get WiFi Channel Key. StatusCode: {response.StatusCode}");
            }

            var data = await response.Content.ReadAsByteArrayAsync();

            // Absolute expiry makes the entry lapse 30 minutes after this write, however often it
            // is read. For example, a key fetched at minute 0 is fetched again on the first call
            // after minute 30.
            cache.Set(cacheIdentifier, data, new MemoryCacheEntryOptions
            {
                AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(30.0),
            });

            return data;
        }


        public async Task<byte[]> GetEnvironmentPublicKey()
        {
            var cacheIdentifier = $"EnvironmentPublicKey";

            if (cache.TryGetValue(cacheIdentifier, out byte[] cachedKey))
            {
                return cachedKey;
            }

            var response = await ServiceClient.GetAsync($"/api/PublicKey/Environment");
            if (!response.IsSuccessStatusCode)
            {
                var message = await response.Content.ReadAsStringAsync();
                throw new Exception($"GetEnvironmentPublicKey Failed: StatusCode: {response.StatusCode} Message: {message}");
            }

            var pubkey = await response.Content.ReadAsByteArrayAsync();

            // No expiration is given, so the key stays cached until evicted. A changed key on the
            // service is not picked up before then.
            cache.Set(cacheIdentifier, pubkey);

            return pubkey;
        }

        public async Task<byte[]> GetRootPublicKey()
        {
            var cacheIdentifier = $"RootPublicKey";
            if (cache.TryGetValue(cacheIdentifier, out byte[] cachedKey))
            {
                return cachedKey;
            }

            var response = await ServiceClient.GetAsync($"/api/PublicKey/Root");
            if (!response.IsSuccessStatusCode)
            {
                var message = await response.Content.ReadAsStringAsync();
                throw new Exception($"GetRootPublicKey Failed: StatusCode: {response.StatusCode} Message: {message}");
            }

            var pubkey = await response.Content.ReadAsByteArrayAsync();

            cache.Set(cacheIdentifier, pubkey);
            return pubkey;
        }

        public async Task<byte[]> SignWithEnvironmentKey(byte[] data)
        {
            // The caller's bytes pass through SigningRequestConditioning before sending, so the
            // service receives the conditioned form, not the raw input.
            var dataContent = new ByteArrayContent(SigningRequestConditioning.SigningRequestData(data));
            dataContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            var response = await ServiceClient.PostAsync($"/api/Sign/Environment", dataContent);
            if (!response.IsSuccessStatusCode)
            {
                var message = await response.Content.ReadAsStringAsync();
                throw new Exception($"Signing Failed: StatusCode: {response.StatusCode} Message: {message}");
            }

            // The signature bytes are returned as they arrive and are not cached, so every call
            // reaches the service.
            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task<byte[]> SignWithRootKey(byte[] data)
        {
            // The flow matches SignWithEnvironmentKey and differs only in the endpoint, so the
            // error message does not say which key failed.
            var dataContent = new ByteArrayContent(SigningRequestConditioning.SigningRequestData(data));
            dataContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            var response = await ServiceClient.PostAsync($"/api/Sign/Root", dataContent);
            if (!response.IsSuccessStatusCode)
            {
                var message = await response.Content.ReadAsStringAsync();
                throw new Exception($"Signing Failed: StatusCode: {response.StatusCode} Message: {message}");
            }

            return await response.Content.ReadAsByteArrayAsync();
        }
    }
}
