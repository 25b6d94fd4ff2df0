using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using RenriRix.Data;
using RenriRix.Enums;

namespace RenriRix
{
    /// <summary>
    /// Reads RenriRix's settings file, RenriRix.settings.json beside this assembly: the portal's
    /// addresses by key and the hosts the browser may stay on.
    /// </summary>
    public static class ConfigManager
    {
        private static readonly object settingsLock = new object();
        private static readonly string settingsFile = Path.Combine(Path.GetDirectoryName(typeof(ConfigManager).Assembly.Location), "RenriRix.settings.json");
        private static Settings settings;

        /// <summary>
        /// The folder of the browser engine's cache.
        /// </summary>
        public static string GALSARENTempPath { get; set; }

        public static string GetUrl(DalneNexUrl key)
        {
            return GetUrl(key.ToString());
        }

        /// <summary>
        /// Returns null for a key the settings file does not hold.
        /// </summary>
        public static string GetUrl(string key)
        {
            string url;
            return key != null && Current.Urls.TryGetValue(key, out url) ? url : null;
        }

        public static HashSet<string> GetValidUrlHostSet()
        {
            return new HashSet<string>(Current.ValidHosts);
        }

        /// <summary>
        /// The portal tells the applications apart by their version codes, such as "MRV171".
        /// </summary>
        public static string GetApplicationIdForDownload(DalneNexConnectionInfo connectionInfo)
        {
            return connectionInfo.AppVersion;
        }

        private static Settings Current
        {
            get
            {
                lock (settingsLock)
                {
                    if (settings == null)
                        settings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(settingsFile));
                    return settings;
                }
            }
        }

        private class Settings
        {
            public Dictionary<string, string> Urls { get; set; } = new Dictionary<string, string>();
            public List<string> ValidHosts { get; set; } = new List<string>();
        }
    }
}
