/*
 * Wraps a plugin updater built from a GUID read from the local machine registry. CheckUpdate runs
 * the check on a worker thread and ignores failures. DownloadUpdate starts at most one download
 * per process.
 */
using Microsoft.Win32;
using System;
using MagiCAD.Plugins.Updater;
using System.Threading.Tasks;

namespace DalneNex.Connect.Common
{
    public class UpdateChecker
    {
        /// <summary>
        /// Static, so the one-download limit holds across all UpdateChecker instances; nothing
        /// resets it.
        /// </summary>
        private static bool downloadStarted;
        private PluginUpdater pluginUpdater;

        public UpdateChecker(string platform, string pluginName, string registrySubKey, string registryValue)
        {
            string pluginGuid = GetPluginGuid(registrySubKey, registryValue);
            pluginUpdater = new PluginUpdater(platform, pluginName, pluginGuid, string.Empty, "yes");
        }

        /// <summary>
        /// Being async void, this returns to the caller at the first await, so callers can neither
        /// wait for the check nor see its exceptions.
        /// </summary>
        public async void CheckUpdate()
        {
            try
            {
                await Task.Run(() => { pluginUpdater.Check(false, false); });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the updater's result on the first call; every later call returns 0 without
        /// downloading.
        /// </summary>
        public int DownloadUpdate()
        {
            int result = 0;

            if (!downloadStarted)
            {
                downloadStarted = true;
                result = pluginUpdater.DownloadPluginUpdate(false);
            }

            return result;
        }

        private string GetPluginGuid(string registrySubKey, string registryValue)
        {
            string subKey = "Software\\Fabrikam Software\\" + registrySubKey;
            RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey);
            if (key != null)
            {
                string pluginGuid = (string)key.GetValue(registryValue);
                key.Close();
                if (pluginGuid == null)
                    pluginGuid = string.Empty;
                return pluginGuid;
            }

            // A missing key or value gives an empty GUID, which the constructor passes to the
            // updater as is.
            return string.Empty;
        }
    }
}
