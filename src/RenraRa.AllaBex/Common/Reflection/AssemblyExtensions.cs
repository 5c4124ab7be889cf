/*
 * Reads an embedded resource as text by matching its manifest name on a case-insensitive suffix.
 * Each assembly's resource-name list is fetched once and kept in a static dictionary shared by
 * every caller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RenraRa.AllaBex.Common.Reflection
{
    public static class AssemblyExtensions
    {
        public static string LoadText(this Assembly assembly, string resourceName)
        {
            IEnumerable<string> names;

            if (!Cache.TryGetValue(assembly, out names))
            {
                names = assembly.GetManifestResourceNames();

                lock (Locker)
                {
                    Cache[assembly] = names;
                }
            }

            // Single throws when no name ends with resourceName, and also when more than one does:
            // "a.json" matches both "X.a.json" and "X.data.json".
            var resPath = names.Single(r => r.EndsWith(resourceName, StringComparison.OrdinalIgnoreCase));

            using (var s = assembly.GetManifestResourceStream(resPath))
            using (var r = new System.IO.StreamReader(s))
            {
                return r.ReadToEnd();
            }
        }

        static readonly object Locker = new object();
        static readonly IDictionary<Assembly, IEnumerable<string>> Cache = new ConcurrentDictionary<Assembly, IEnumerable<string>>();
    }
}
