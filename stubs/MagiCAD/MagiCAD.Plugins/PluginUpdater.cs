// Stand-in for MagiCAD's plug-in updater (MagiCAD.Plugins.Updater). An update is a file in the
// local feed folder named by the MAGICAD_UPDATE_FEED environment variable whose name starts with the
// plug-in's GUID; downloading copies those files into the temp folder under
// "MagiCAD Updates\<platform>".
using System;
using System.IO;
using System.Linq;

namespace MagiCAD.Plugins.Updater
{
    public class PluginUpdater
    {
        public const string FeedVariable = "MAGICAD_UPDATE_FEED";

        private readonly string platform;
        private readonly string pluginGuid;

        public PluginUpdater(string platform, string pluginName, string pluginGuid, string pluginVersion, string silent)
        {
            this.platform = platform;
            this.pluginGuid = pluginGuid;
        }

        /// <summary>
        /// Returns how many update files the feed holds for the plug-in.
        /// </summary>
        public int Check(bool showDialog, bool forceCheck)
        {
            return FindUpdates().Length;
        }

        /// <summary>
        /// Copies the plug-in's update files from the feed and returns how many it took.
        /// </summary>
        public int DownloadPluginUpdate(bool showDialog)
        {
            string[] updates = FindUpdates();
            if (updates.Length > 0)
            {
                string target = Path.Combine(Path.GetTempPath(), "MagiCAD Updates", platform);
                Directory.CreateDirectory(target);
                foreach (string update in updates)
                {
                    File.Copy(update, Path.Combine(target, Path.GetFileName(update)), true);
                }
            }

            return updates.Length;
        }

        private string[] FindUpdates()
        {
            string feed = Environment.GetEnvironmentVariable(FeedVariable);
            if (string.IsNullOrEmpty(pluginGuid) || string.IsNullOrEmpty(feed) || !Directory.Exists(feed))
            {
                return new string[0];
            }

            return Directory.GetFiles(feed)
                .Where(f => Path.GetFileName(f).StartsWith(pluginGuid, StringComparison.OrdinalIgnoreCase))
                .ToArray();
        }
    }
}
