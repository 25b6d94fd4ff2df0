using System;
using System.IO;
using System.Reflection;
using DalneNex.Connect.Common;
using MagiCAD.Plugins.Updater;
using Microsoft.Win32;
using Xunit;

namespace DalneNex.Tests.Common
{
    public class UpdateCheckerTests
    {
        [Fact]
        public void DownloadUpdateAsksTheUpdaterOncePerProcessForThePluginInTheRegistry()
        {
            string guid = Guid.NewGuid().ToString();
            string feed = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(feed);
            File.WriteAllText(Path.Combine(feed, guid + ".msi"), "update");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Fabrikam Software\\DalneNex Connect Tests"))
            {
                key.SetValue("CurrentGuidForMcRev2019", guid);
            }
            string previousFeed = Environment.GetEnvironmentVariable(PluginUpdater.FeedVariable);
            Environment.SetEnvironmentVariable(PluginUpdater.FeedVariable, feed);
            // As in a new process, no download has been asked for yet.
            typeof(UpdateChecker).GetField("updateChecker", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            try
            {
                UpdateChecker checker = new UpdateChecker("mcrev", "DalneNex Connect", "DalneNex Connect Tests", "CurrentGuidForMcRev2019");

                Assert.Equal(1, checker.DownloadUpdate());
                Assert.Equal(0, checker.DownloadUpdate());
            }
            finally
            {
                Environment.SetEnvironmentVariable(PluginUpdater.FeedVariable, previousFeed);
                Registry.LocalMachine.DeleteSubKeyTree("Software\\Fabrikam Software\\DalneNex Connect Tests", false);
                Directory.Delete(feed, true);
                File.Delete(Path.Combine(Path.GetTempPath(), "MagiCAD Updates", "mcrev", guid + ".msi"));
            }
        }
    }
}
