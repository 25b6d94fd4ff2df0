/*
 * Drives the ElbeTix uninstaller and two of its internal types. Each test works in its own scratch
 * folder, which Dispose deletes. The uninstall test lays out a fake installation under a scratch
 * home: files, Mono registry values and a running tray process. It then runs ElbeTix under Mono
 * and checks the folders, add-in file, settings values and the one telemetry event. The other
 * tests reach the wait-dialog shower and the zip extractor through reflection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using RestartManagerWrapper;
using Xunit;

namespace DalneNex.Tests.ElbeTix
{
    // ElbeTix runs as its own process, as a user starts it, with its own home, registry and
    // telemetry folder. Only the tray app holds a file open, which the uninstaller ends itself, and
    // debug mode is off, so it shows no dialog.
    public class UninstallTests : IDisposable
    {
        private readonly string scratch = Path.Combine(Path.GetTempPath(), "elbetix-" + Guid.NewGuid().ToString("N"));

        private string Home => Path.Combine(scratch, "home");
        private string AppData => Path.Combine(Home, ".config");

        public void Dispose()
        {
            if (Directory.Exists(scratch))
                Directory.Delete(scratch, true);
        }

        // Mono keeps the user's hive as one folder a key, named in lowercase, with its values in values.xml.
        private string KeyFolder(string key) => Path.Combine(Home, ".mono", "registry", "CurrentUser", key.Replace('\\', '/').ToLowerInvariant());

        /// <summary>
        /// Writes one Mono registry key. namesAndValues alternates names and string values, so
        /// ("A","1","B","2") gives A=1 and B=2, and an odd count throws on the missing value. Each
        /// call overwrites values.xml, so writing the same key twice keeps only the second set of
        /// values.
        /// </summary>
        private void WriteKey(string key, params string[] namesAndValues)
        {
            Directory.CreateDirectory(KeyFolder(key));
            var values = new XElement("values");
            for (int i = 0; i < namesAndValues.Length; i += 2)
                values.Add(new XElement("value", new XAttribute("name", namesAndValues[i]), new XAttribute("type", "string"), namesAndValues[i + 1]));
            values.Save(Path.Combine(KeyFolder(key), "values.xml"));
        }

        private string CreateFile(params string[] path)
        {
            // Every file lies under AppData, the .config folder of the scratch home, and its
            // parent folders are created first.
            string file = Path.Combine(new[] { AppData }.Concat(path).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "x");
            return file;
        }

        private void RecordPlugin(string platform, string module, string config)
        {
            // Each plugin gets its own subkey under InstalledPlugins, named by a new guid, with
            // its module folder as InstallPath1 and its config file as InstallPath2.
            WriteKey(@"Software\Welvidor Oy\DalneNex for Windows\InstalledPlugins\" + Guid.NewGuid(), "InstallPath1", module, "InstallPath2", config,
                "PlatformType", platform, "PlatformVersion", "2020", "PluginVersion", "1.0.0.0", "ToBeRemoved", "0");
        }

        [Fact]
        public void UninstallRemovesPluginsFoldersAndSettingsAndReportsIt()
        {
            string app = Path.GetDirectoryName(CreateFile("Welvidor Oy", "DalneNex for Windows", "LocalServer", "MagiLocalServer.exe"));
            string uninstaller = Path.GetDirectoryName(CreateFile("Welvidor Oy", "DalneNex for Windows Uninstaller", "ElbeTix.exe"));
            string revit = Path.GetDirectoryName(CreateFile("Autodesk", "Revit", "Addins", "2020", "DalneNexForWindows_v1_0_0_0", "DalneNexPluginRevit2020.dll"));
            string revitConfig = CreateFile("Autodesk", "Revit", "Addins", "2020", "DalneNexForWindows_v1_0_0_0.addin");
            string acad = Path.GetDirectoryName(CreateFile("Autodesk", "ApplicationPlugins", "DalneNex2020_v1_0_0_0.bundle", "PackageContents.xml"));
            // InstallationPath is the parent of the LocalServer folder. Both folder paths are
            // stored with a trailing slash.
            WriteKey(@"Software\Welvidor Oy\DalneNex for Windows", "InstallationPath", Path.GetDirectoryName(app) + "/", "UninstallerPath", uninstaller + "/",
                "LocalServerPath", Path.Combine(app, "MagiLocalServer.exe"), "CurrentVersion", "2.1.0.0");
            RecordPlugin("Revit", revit, revitConfig);
            RecordPlugin("Autocad", acad, Path.Combine(acad, "PackageContents.xml"));
            // The tray app runs from its folder and holds its own file open.
            string tray = CreateFile("Welvidor Oy", "DalneNex for Windows", "SystemTray", "SystemTray.exe");
            // The tray file is a copy of /bin/sh, so the process runs from the tray file itself.
            // The script opens that file on descriptor 3 and then blocks on read until its input
            // ends or it is killed.
            File.Copy("/bin/sh", tray, true);
            var holder = Process.Start(new ProcessStartInfo(tray, "-c 'exec 3<\"$0\"; echo open; read x' \"" + tray + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            });
            Assert.Equal("open", holder.StandardOutput.ReadLine());

            // The assembly holding RestartManager is ElbeTix, run under mono with Uninstall=1.
            // ClientID and Browser are the values the telemetry event must report back.
            var start = new ProcessStartInfo("mono", "\"" + typeof(RestartManager).Assembly.Location + "\" Uninstall=1 ClientID=abc Browser=browser1") { UseShellExecute = false };
            start.EnvironmentVariables["HOME"] = Home;
            // MONO_REGISTRY_PATH moves the machine hive into scratch. MONO_IOMAP=all lets Mono
            // match Windows-style paths regardless of case and slash direction.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(scratch, "machine");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MAGITELEMETRY_FOLDER"] = scratch;
            using (Process uninstall = Process.Start(start))
            {
                // The uninstaller gets two minutes at most. If it is still running, it is killed
                // before the assertion so it cannot outlive the test.
                bool exited = uninstall.WaitForExit(120000);
                if (!exited)
                    uninstall.Kill();
                Assert.True(exited, "the uninstaller did not end (a dialog is open?)");
                Assert.Equal(0, uninstall.ExitCode);
            }
            // The uninstaller ends the tray app itself, so the holder must exit within ten
            // seconds.
            Assert.True(holder.WaitForExit(10000));

            // Path.GetDirectoryName(app) is the installation folder, the parent of LocalServer.
            foreach (string folder in new[] { Path.GetDirectoryName(app), uninstaller, revit, acad })
                Assert.False(Directory.Exists(folder), folder);
            Assert.False(File.Exists(revitConfig));
            // The telemetry at the end opens the settings anew, which makes their key again, empty.
            string settings = KeyFolder(@"Software\Welvidor Oy\DalneNex for Windows");
            Assert.Empty(Directory.EnumerateFileSystemEntries(settings));
            // Exactly one event line is expected in the telemetry folder's events.jsonl.
            JObject sent = JObject.Parse(File.ReadAllLines(Path.Combine(scratch, "events.jsonl")).Single());
            Assert.Equal("DalneNexUninstallEvent", (string)sent["Event"]);
            JToken data = sent["Data"];
            Assert.Equal(new[] { "abc", "browser1", "2", "1", "True", "" },
                new[] { data["ClientID"], data["Browser"], data["OldVersion"]["Major"], data["OldVersion"]["Minor"], data["UnInstallationSuccessful"], data["UnInstallationErrorMessage"] }.Select(v => (string)v));
        }

        [Fact]
        public void ShowingTheWaitDialogAgainEndsTheFirstOne()
        {
            // InstallDlgShower is not public, so it is created and called through reflection. Show
            // keeps the thread its dialog runs on in the non-public UIThread property.
            Type type = typeof(RestartManager).Assembly.GetType("ElbeTix.InstallDlgShower");
            object shower = Activator.CreateInstance(type);
            type.GetMethod("Show").Invoke(shower, new object[] { false });
            Thread first = (Thread)type.GetProperty("UIThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shower);
            // The second Show followed by Dispose must let the first dialog's thread end.
            type.GetMethod("Show").Invoke(shower, new object[] { false });
            ((IDisposable)shower).Dispose();
            bool ended = first.Join(10000);
            // A thread still alive after ten seconds is aborted, so the test run can finish before
            // the assertion fails.
            if (!ended)
                first.Abort();
            Assert.True(ended, "the first dialog is still open");
        }

        [Fact]
        public void ZipBesideTheAppIsExtractedWhileAnotherReaderHasItOpen()
        {
            string source = Path.Combine(scratch, "source"), target = Path.Combine(scratch, "target");
            Directory.CreateDirectory(source);
            Directory.CreateDirectory(target);
            File.WriteAllText(Path.Combine(source, "app.txt"), "x");
            // The zip is named after the scratch folder, so it is unique to this test instance. It
            // is placed beside the ElbeTix assembly because only its file name is passed to
            // UnzipZIPFile.
            string name = Path.GetFileName(scratch) + ".zip";
            string zip = Path.Combine(Path.GetDirectoryName(typeof(RestartManager).Assembly.Location), name);
            ZipFile.CreateFromDirectory(source, zip);
            try
            {
                // The zip is only read, so it opens beside a reader that lets others read only.
                using (File.OpenRead(zip))
                    typeof(RestartManager).Assembly.GetType("ElbeTix.ZipUtils").GetMethod("UnzipZIPFile").Invoke(null, new object[] { name, target, true });
            }
            finally
            {
                // The zip lives outside scratch, so it is removed here rather than by Dispose.
                File.Delete(zip);
            }
            Assert.Equal("x", File.ReadAllText(Path.Combine(target, "app.txt")));
        }
    }
}
