/*
 * Loads named byte-array keys from a JSON blob in Azure storage on the first GetKey call and then
 * serves them from memory. The blob path's first segment names the container and the rest names
 * the blob. Names compare case-insensitively, and an unknown name returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RenraRa.AllaBex.ServiceModel.WebHooks.Storage;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Security
{
    internal class KeyStore : IKeyStore
    {
        private readonly StorageOptions storageOptions;
        private readonly IDictionary<string, byte[]> keys = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The lock is static and shared by all instances, though each instance has its own
        /// dictionary.
        /// </summary>
        private static readonly object lockObject = new object();

        public KeyStore(IOptions<WebHookOptions> injectedOptions)
        {
            storageOptions = injectedOptions.Value.StorageOptions;
        }

        public byte[] GetKey(string name)
        {
            // The first check skips the lock once keys exist, and the second stops a thread that
            // waited from loading again. A blob with no keys leaves the dictionary empty, so every
            // call reloads it. Wait() blocks and rethrows load errors wrapped in an
            // AggregateException.
            if (keys.Count == 0)
            {
                lock (lockObject)
                {
                    if (keys.Count == 0)
                    {
                        // thread safe sync load of the keys
                        LoadKeysFromStorageAsync().Wait();
                    }
                }
            }

            keys.TryGetValue(name, out byte[] result);
            return result;
        }

        internal async Task LoadKeysFromStorageAsync()
        {
            var (containerName, keyBlobPath) = DecomposeBlobPath(storageOptions.KeyBlobPath);

            var cloudStorageAccount =
                CloudStorageAccount.Parse(storageOptions.ConnectionString);
            var cloudBlobClient = cloudStorageAccount.CreateCloudBlobClient();
            var container = cloudBlobClient.GetContainerReference(containerName);
            var keyBlob = container.GetBlockBlobReference(keyBlobPath);
            var exists = await keyBlob.ExistsAsync();
            if (!exists)
            {
                // A missing blob fails GetKey for every key name rather than returning null.
                throw new FileNotFoundException("Key blob not found");
            }

            using (var stream = new MemoryStream())
            {
                await keyBlob.DownloadToStreamAsync(stream);
                stream.Seek(0, System.IO.SeekOrigin.Begin);

                using (StreamReader reader = new StreamReader(stream))
                {
                    var jsonString = reader.ReadToEnd();
                    // Json.NET reads each byte[] value from a base64 string, so the blob looks
                    // like {"EncryptionKey":"<base64>", ...}.
                    var keyCollection = JsonConvert.DeserializeObject<Dictionary<string, byte[]>>(jsonString);
                    foreach (var kvp in keyCollection)
                    {
                        keys[kvp.Key] = kvp.Value;
                    }
                }
            }
        }

        /// <summary>
        /// "keys/master.json" gives container "keys" and blob "master.json"; "keys" alone gives an
        /// empty blob name.
        /// </summary>
        private static (string containerName, string blobPath) DecomposeBlobPath(string blobPath)
        {
            if (string.IsNullOrEmpty(blobPath))
            {
                throw new ArgumentException("blobPath not specified", blobPath);
            }

            var components = blobPath.Split('/');
            var containerName = components.FirstOrDefault();
            // A leading slash makes the first segment empty and is rejected here.
            if (string.IsNullOrEmpty(containerName))
            {
                throw new InvalidOperationException("blobPath is invalid.");
            }

            var blobFileName = Path.Combine(components.Skip(1).ToArray());

            return (containerName, blobFileName);
        }
    }
}
