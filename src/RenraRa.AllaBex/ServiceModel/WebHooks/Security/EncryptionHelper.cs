/*
 * Extension methods that run an IEncryptionService over byte arrays through memory streams. Each
 * call fetches the keys named "EncryptionKey" and "AuthenticationKey" from the static KeyStore, so
 * KeyStore must be assigned before the first call.
 */
using System.IO;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Security
{
    internal static class EncryptionHelper
    {
        internal static IKeyStore KeyStore { get; set; }

        private static byte[] EncryptionKey => KeyStore.GetKey("EncryptionKey");
        private static byte[] AuthenticationKey => KeyStore.GetKey("AuthenticationKey");

        public static byte[] Encrypt(this RenraRa.Security.IEncryptionService service, byte[] clearText)
        {
            using (var from = new MemoryStream(clearText))
            using (var to = new MemoryStream())
            {
                service.Encrypt(from, to, EncryptionKey, AuthenticationKey);
                // ToArray returns all written bytes whatever the stream position.
                return to.ToArray();
            }
        }

        public static byte[] Decrypt(this RenraRa.Security.IEncryptionService service, byte[] cipherText)
        {
            using (var from = new MemoryStream(cipherText))
            using (var to = new MemoryStream())
            {
                service.Decrypt(from, to, EncryptionKey, AuthenticationKey);
                return to.ToArray();
            }
        }
    }
}
