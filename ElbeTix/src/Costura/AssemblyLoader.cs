/*
 * Resolves failed assembly loads in the current AppDomain by serving assemblies stored as embedded
 * resources inside the executing assembly, most of them deflate-compressed. Attach hooks
 * ResolveAssembly into AssemblyResolve once. On each event the resolver first checks a cache of
 * names already known to be missing, then reuses a loaded assembly with the same simple name and
 * culture. Only after that does it build a lowercase lookup key and load the bytes, plus symbols
 * where listed, from the tables filled by the static constructor. Names that cannot be found are
 * cached so later requests fail fast.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, because AssemblyResolve can be raised on several threads at once.
        /// </summary>
        private static readonly object nullCacheLock = new object();
        /// <summary>
        /// Holds full requested names, as in e.Name, that could not be resolved; only the keys are
        /// used, and every value is true.
        /// </summary>
        private static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// Keys are lowercase simple names, prefixed with the culture for satellites, as in
        /// "de.raltanor.resources". They must match the key built in
        /// ReadFromEmbeddedResources.
        /// </summary>
        private static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();

        /// <summary>
        /// Uses the same key scheme as assemblyNames but maps to compressed symbol resources; an
        /// entry is read only after assemblyNames yields a stream for the same key.
        /// </summary>
        private static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Set to 1 by the first Attach call; it is an int so that Interlocked.Exchange can operate
        /// on it.
        /// </summary>
        private static int isAttached;

        /// <summary>
        /// Keys are matched case-sensitively by the default Dictionary comparer, so the "zh-CN"
        /// prefix keeps its capitals: ReadFromEmbeddedResources lowercases only the simple name and
        /// prepends the culture name as it is. Only one key also gets a symbol entry.
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("de.raltanor.resources", "costura.de.raltanor.resources.dll.compressed");
            assemblyNames.Add("fr.raltanor.resources", "costura.fr.raltanor.resources.dll.compressed");
            assemblyNames.Add("interop.iwshruntimelibrary", "costura.interop.iwshruntimelibrary.dll.compressed");
            assemblyNames.Add("raltanor", "costura.raltanor.dll.compressed");
            symbolNames.Add("raltanor", "costura.raltanor.pdb.compressed");
            assemblyNames.Add("magitelemetry.lib.1.0.59", "costura.magitelemetry.lib.1.0.59.dll.compressed");
            assemblyNames.Add("microsoft.deployment.compression", "costura.microsoft.deployment.compression.dll.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("ru.raltanor.resources", "costura.ru.raltanor.resources.dll.compressed");
            assemblyNames.Add("zh-CN.raltanor.resources", "costura.zh-CN.raltanor.resources.dll.compressed");
        }

        private static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }

            return culture.Name;
        }

        /// <summary>
        /// Compares only the simple name and culture, ignoring case, version and public key token,
        /// so an already loaded assembly with that name and culture is returned whatever its
        /// version; a null culture compares equal to the invariant culture's empty name.
        /// </summary>
        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var testName = assembly.GetName();

                if (string.Equals(testName.Name, name.Name,
                        StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(CultureToString(testName.CultureInfo), CultureToString(name.CultureInfo),
                        StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        private static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        private static Stream LoadStream(string fullName)
        {
            var currentAssembly = Assembly.GetExecutingAssembly();

            // A compressed resource is inflated fully into a MemoryStream rewound to 0, so the
            // returned stream outlives the disposed resource and deflate streams and has the
            // Length that ReadStream needs.
            if (fullName.EndsWith(".compressed"))
            {
                using (var compressedStream = currentAssembly.GetManifestResourceStream(fullName))
                using (var deflateStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                {
                    var memoryStream = new MemoryStream();
                    CopyTo(deflateStream, memoryStream);
                    memoryStream.Position = 0;

                    return memoryStream;
                }
            }

            return currentAssembly.GetManifestResourceStream(fullName);
        }

        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        private static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // For example, "RaltaNor.resources" with culture "de" gives
            // "de.raltanor.resources".
            var name = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                name = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, name);
            }

            byte[] assemblyBytes;
            using (var stream = LoadStream(assemblyNames, name))
            {
                // When there is no assembly entry for the key, the request is not embedded;
                // returning null lets ResolveAssembly record it as missing.
                if (stream == null)
                {
                    return null;
                }
                assemblyBytes = ReadStream(stream);
            }

            using (var stream = LoadStream(symbolNames, name))
            {
                if (stream != null)
                {
                    var symbolBytes = ReadStream(stream);
                    return Assembly.Load(assemblyBytes, symbolBytes);
                }
            }

            return Assembly.Load(assemblyBytes);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                // Names recorded as missing return null at once, skipping both the loaded-assembly
                // scan and the resource lookup.
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var assemblyName = new AssemblyName(e.Name);

            var existingAssembly = ReadExistingAssembly(assemblyName);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, assemblyName);

            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    // The name is recorded before the retargetable fallback, so if Assembly.Load
                    // raises this event again for the same name, the cache returns null instead of
                    // recursing.
                    nullCache[e.Name] = true;
                }

                // For retargetable names the runtime's own loader is tried with the full requested
                // name, and its result is returned.
                if ((assemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    // This is needed to load retargetable assemblies
                    // See http://blogs.msdn.com/b/suzcook/archive/2003/05/29/57143.aspx
                    assembly = Assembly.Load(assemblyName);
                }
            }

            return assembly;
        }

        public static void Attach()
        {
            // Exchange returns the old value, so only the first caller sees 0 and adds the
            // handler; repeated or concurrent calls return without subscribing twice.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
