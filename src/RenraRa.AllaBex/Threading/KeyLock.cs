using System;
using System.Threading.Tasks;
using AsyncKeyedLock;

namespace RenraRa.AllaBex.Threading
{
    /// <summary>
    /// Lets one caller at a time through for each key; disposing what <see cref="AcquireAsync"/> returns lets the next one in.
    /// </summary>
    public static class KeyLock
    {
        private static readonly AsyncKeyedLocker<string> Locks = new AsyncKeyedLocker<string>();

        public static async Task<IDisposable> AcquireAsync(string key) => await Locks.LockAsync(key);
    }
}
