/*
 * Checks that an update found in a local feed stops a command once per process. The test first
 * stores a fresh guid under the machine key for Revit 2021 and points the updater's feed variable
 * at a temp folder. That folder holds an msi named after the guid. ProductSelection is then
 * initialized twice on stubbed Revit objects. Afterwards the feed variable, key and feed folder
 * are restored or removed, along with the msi of that guid under the temp MagiCAD Updates folder.
 */
using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DalneNex.Connect.Revit;
using MagiCAD.Plugins.Updater;
using Microsoft.Win32;
using Xunit;

namespace DalneNex.Tests.Common
{
    /// <summary>
    /// Outside the Revit collection, so it runs before every test that starts a command: the
    /// process's first request for an update is this test's.
    /// </summary>
    public class UpdateCheckerTests
    {
        [Fact]
        public void AnInstalledUpdateStopsTheCommandOncePerProcess()
        {
            string guid = Guid.NewGuid().ToString();
            string feed = Path.Combine(Path.GetTempPath(), guid);
            Directory.CreateDirectory(feed);
            File.WriteAllText(Path.Combine(feed, guid + ".msi"), "update");
            // The earlier value, possibly null, is put back in finally, so later tests see the
            // environment as it was.
            string previousFeed = Environment.GetEnvironmentVariable(PluginUpdater.FeedVariable);
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Fabrikam Software\\DalneNex Connect"))
                {
                    // The value's name ties the guid to Revit 2021, the version the Application
                    // below is built for.
                    key.SetValue("CurrentGuidForMcRev2021", guid);
                }
                Environment.SetEnvironmentVariable(PluginUpdater.FeedVariable, feed);
                Application application = new Application("2021", LanguageType.English_USA);
                ApplicationSettings settings = new ApplicationSettings(new UIControlledApplication(application)) { RevitSettings = new RevitUISettings() };
                ExternalCommandData command = new ExternalCommandData(new UIApplication(application) { ActiveUIDocument = new UIDocument(new Document()) });

                // Both calls run in the same process: the first meets the update and returns
                // false, and the second returns true, so the update blocks a command only once.
                Assert.False(new ProductSelection(settings, "Tests.Search").Initialize(command));
                Assert.True(new ProductSelection(settings, "Tests.Search").Initialize(command));
            }
            finally
            {
                Environment.SetEnvironmentVariable(PluginUpdater.FeedVariable, previousFeed);
                Registry.LocalMachine.DeleteSubKeyTree("Software\\Fabrikam Software\\DalneNex Connect", false);
                Directory.Delete(feed, true);
                File.Delete(Path.Combine(Path.GetTempPath(), "MagiCAD Updates", "mcrev", guid + ".msi"));
            }
        }
    }
}
