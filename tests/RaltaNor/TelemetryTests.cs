/*
 * Tests the telemetry sender. Each MagiUtils event call, and the one on a Telemetry instance,
 * appends a JSON line to events.jsonl in the folder named by MAGITELEMETRY_FOLDER. The constructor
 * points that variable at a unique temp folder, and Dispose clears it and deletes the folder. Most
 * events take their basic data from the stored settings, while the uninstall event takes it from
 * its arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using RaltaNor;
using Xunit;

namespace DalneNex.Tests.RaltaNor
{
    [Collection("RaltaNor")]
    public class TelemetryTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance keeps runs from reading each other's events.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "telemetry-" + Guid.NewGuid().ToString("N"));

        public TelemetryTests()
        {
            TestRegistry.Reset();
            // Must be set before any event is sent, since the sender writes to the folder this
            // variable names.
            Environment.SetEnvironmentVariable("MAGITELEMETRY_FOLDER", folder);
        }

        public void Dispose()
        {
            // Cleared so that later tests do not write into a deleted folder.
            Environment.SetEnvironmentVariable("MAGITELEMETRY_FOLDER", null);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        private List<JObject> Events()
        {
            string file = Path.Combine(folder, "events.jsonl");
            // Parses one JSON object per line; a missing file means no event was written, giving
            // an empty list.
            return File.Exists(file) ? File.ReadAllLines(file).Select(JObject.Parse).ToList() : new List<JObject>();
        }

        [Fact]
        public void EachEventReachesTheTelemetryFileWithItsOwnFieldsUntilClosed()
        {
            // Settings the events read; "Staging" is a server name the sender does not know.
            new MagiRegistry { InstalledVersion = new Version(2, 1), RSSFeedRegion = "France", TelemetryServer = "Staging" };

            MagiUtils.SendNewsEvent("http://news.example/1", new List<string> { "bim", "MEP tools" });
            MagiUtils.SendAdEvent("http://ad.example/", "news");
            MagiUtils.SendBelviLixPageOpenedEvent("tray");
            MagiUtils.SendDalneNexPageOpenedEvent("browser");
            MagiUtils.SendUpdateDalneNexEvent(true, "http://update.example/");
            MagiUtils.SendDownloadEvent(true, null, false, "Maker", "P1", "F1", "Revit", "MEP", "2021", 1500, "p1.rfa", false);
            MagiUtils.SendUninstallEvent(null, "browser1", 700, new Version(2, 0), true, null, "Test", "English", "China");
            MagiUtils.SendInstallEvent(false, "client-1", null, true, null, 900, new Version(2, 0), new Version(2, 1), null);
            var closed = new Telemetry();
            closed.Dispose();
            // This event is sent after Dispose and must not reach the file, which is why the
            // expected list ends with the install event.
            closed.SendAdEvent("http://ad.example/", "closed");

            List<JObject> events = Events();
            Assert.Equal(new[] { "NewsClickedEvent", "AdClickedEvent", "MagiCADPageOpenedEvent", "DalneNexPageOpenedEvent", "DalneNexUpdateEvent", "DalneNexDownloadEvent", "DalneNexUninstallEvent", "DalneNexInstallEvent" },
                events.Select(e => (string)e["Event"]));
            // Reads a field of an event's Data object; casting a missing field to string gives
            // null.
            Func<int, string, string> data = (i, name) => (string)events[i]["Data"][name];
            // The basic data, from the registry; an unknown server name falls back to the default.
            Assert.Equal("Production", (string)events[0]["Server"]);
            Assert.Equal("Production", data(0, "TelemetryServer"));
            Assert.Equal("2.1", data(0, "ApplicationVersion"));
            Assert.Equal("English", data(0, "UILanguage"));
            Assert.Equal("France", data(0, "RSSFrom"));
            Assert.Equal("http://news.example/1", data(0, "LinkOpened"));
            Assert.Equal("True", data(0, "TagsBIM"));
            // The test expects the tag "bim" to set the BIM flag but "MEP tools" not to set the
            // MEP flag; flags are written as "True" and "False".
            Assert.Equal("False", data(0, "TagsMEP"));
            Assert.Equal("news", data(1, "FromPage"));
            Assert.Equal("tray", data(2, "FromPage"));
            Assert.Equal("browser", data(3, "FromPage"));
            Assert.Equal("http://update.example/", data(4, "DownloadUri"));
            Assert.Equal("p1.rfa", data(5, "FileName"));
            // The uninstall event takes server, language and region from its caller.
            Assert.Equal("Test", data(6, "TelemetryServer"));
            Assert.Equal("China", data(6, "RSSFrom"));
            // The uninstall event writes ClientID as empty text and has no ApplicationVersion,
            // although 2.1 is stored.
            Assert.Equal("", data(6, "ClientID"));
            Assert.Null(data(6, "ApplicationVersion"));
            Assert.Equal("client-1", data(7, "ClientID"));
            // The install event takes the client ID from its arguments and writes Browser as empty
            // text.
            Assert.Equal("", data(7, "Browser"));
        }
    }
}
