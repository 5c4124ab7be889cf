/*
 * Returns the byte-array key stored under an identifier in a dictionary supplied at construction,
 * or null when the identifier is absent.
 */
using System.Collections.Generic;
using RenraRa.AllaBex.Devices.Security;

namespace RenraRa.AllaBex.Common.Security
{
     public class KeyProvider : IKeyProvider
    {
        private Dictionary<string, byte[]> keys;
        public KeyProvider(Dictionary<string, byte[]> keys)
        {
            this.keys = keys;
        }
        public byte[] GetKey(string identifier)
        {
            byte[] key;
            keys.TryGetValue(identifier, out key);

            return key;
        }
    }
}
