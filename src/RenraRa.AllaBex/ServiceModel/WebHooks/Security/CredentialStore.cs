/*
 * Keeps credentials in an Azure table under an empty partition key. Data is encrypted before
 * writing and decrypted after reading, and each instance keeps an in-memory cache of clear-text
 * credentials. Credentials for a URI are keyed by a GUID built from an MD5 hash of the normalized
 * URI, and basic credentials by username. Reads try the cache first and fill it only when the
 * table has the row, so a missing id hits the table on every call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using RenraRa.AllaBex.ServiceModel.WebHooks.Storage;
using RenraRa.Security;
using Microsoft.Extensions.Options;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Security
{
    public class CredentialStore : ICredentialStore
    {
        private readonly AzureTableStore<Credential> store;
        /// <summary>
        /// Entries hold decrypted Data and never expire, so once an id is cached this instance does
        /// not see later changes made to the table elsewhere.
        /// </summary>
        private readonly IDictionary<string, Credential> cachedCredentials = new ConcurrentDictionary<string, Credential>();

        public CredentialStore(IEncryptionService encryptionService, IOptions<WebHookOptions> injectedOptions)
        {
            var storageOptions = injectedOptions.Value.StorageOptions;
            store = new AzureTableStore<Credential>(storageOptions.ConnectionString, storageOptions.CredentialStoreName);
            EncryptionService = encryptionService;
        }

        private IEncryptionService EncryptionService { get; }

        // Gets the credentials associated with the given URI.
        public async Task<Credential> GetCredentialAsync(Uri uri)
        {
            string key = GetKey(uri.ToNormalizedString());
            return await GetCredentialAsync(key);
        }

        public async Task<Credential> GetCredentialAsync(string id)
        {
            if (!cachedCredentials.TryGetValue(id, out Credential credential))
            {
                credential = await store.GetAsync(String.Empty, id);
                if (credential != null)
                {
                    // Decrypts in place on the loaded entity, so the cache and the caller both get
                    // clear bytes.
                    credential.Data = EncryptionHelper.Decrypt(EncryptionService, credential.Data);
                    cachedCredentials[id] = credential;
                }
            }

            return credential;
        }

        // Saves the credentials for the given URI.
        public async Task SaveCredentialAsync(Uri uri, Credential credential)
        {
            string key = GetKey(uri.ToNormalizedString());
            // An empty Id defaults to the URI key, and this changes the caller's object.
            if (String.IsNullOrEmpty(credential.Id))
            {
                credential.Id = key;
            }

            var cipherData = EncryptionHelper.Encrypt(EncryptionService, credential.Data);
            // A new entity carries the cipher bytes, so the caller's object keeps clear Data and
            // is what gets cached.
            await store.SaveAsync(string.Empty, key, new Credential(credential.Id, credential.Kind, cipherData));
            cachedCredentials[key] = credential;
        }

        // Saves the credentials for the given username and password.
        public async Task SaveCredentialAsync(string username, string password)
        {
            var clearData = Encoding.UTF8.GetBytes(password);
            var cipherData = EncryptionHelper.Encrypt(EncryptionService, clearData);
            var credential = new Credential(username, "basic", cipherData);
            await store.SaveAsync(string.Empty, username, credential);
            // The cache keeps clear password bytes, the same form a decrypted read would produce.
            cachedCredentials[username] = new Credential(username, "basic", clearData);
        }

        // Deletes the credentials for the given username.
        public async Task DeleteCredentialAsync(string username)
        {
            await store.DeleteAsync(string.Empty, username);
            if (cachedCredentials.ContainsKey(username))
            {
                cachedCredentials.Remove(username);
            }
        }

        // Deletes the credentials associated with the given URI.
        public async Task DeleteCredentialAsync(Uri uri)
        {
            string key = GetKey(uri.ToNormalizedString());
            await DeleteCredentialAsync(key);
        }

        /// <summary>
        /// Normalizes the URI, hashes its UTF-8 bytes with MD5 and turns the 16-byte hash into a
        /// GUID string of 36 characters. The Guid constructor reverses the byte order of its first
        /// three fields, so the result is not the plain hex of the hash.
        /// </summary>
        private static string GetKey(string uri)
        {
            uri = uri.ToNormalizedUri();
            using (var md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(uri);
                byte[] hash = md5.ComputeHash(inputBytes);
                var result = new Guid(hash);
                return result.ToString();
            }
        }
    }
}
