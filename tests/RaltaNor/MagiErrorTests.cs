/*
 * Tests the error report: the tab-separated table it shows and how it is posted as JSON to a local
 * HTTP server. Each test first writes settings through a MagiRegistry and then calls report code
 * that reads those settings back from the settings store, so an object created only for its
 * setters is enough. The constructor clears that store before each test.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RaltaNor;
using Xunit;

namespace DalneNex.Tests.RaltaNor
{
    [Collection("RaltaNor")]
    public class MagiErrorTests
    {
        public MagiErrorTests()
        {
            // Clears the stored settings so that values an earlier test wrote do not show up in
            // this test's reports.
            TestRegistry.Reset();
        }

        [Fact]
        public void TableViewHasALineForEachPropertyUnderItsDisplayName()
        {
            // Only the setters matter here: the report below reads the client ID and version from
            // the stored settings, not from this object, and a two-part Version prints as "2.1".
            new MagiRegistry { ClientID = "client-1", InstalledVersion = new Version(2, 1) };
            // The braces in the description appear unchanged in the expected line, so the
            // description is not run through a format call.
            var report = new MagiErrorReport { ErrorDescription = "no access to {0B1C} {" };

            // Fields with no value still get a line, with nothing after the tab;
            // RemoveEmptyEntries only drops blank lines, such as one after the final line break.
            Assert.Equal(new[]
            {
                "Client ID:\tclient-1",
                "Windows Version:\t" + Environment.OSVersion,
                "Browser:\t",
                "Installed with browser:\t",
                "DalneNex for Windows version:\t2.1",
                "Error technical details:\tno access to {0B1C} {"
            }, report.GetTableView().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public async Task ReportsArePostedAsJsonToTheGivenOrTheSettingsUri()
        {
            // Kept in a variable so that ErrorReportURI can be changed later. "report" alone is
            // not an absolute URI.
            var registry = new MagiRegistry { ClientID = "client-1", ErrorReportURI = "report" };
            using (var server = new LocalHttp(""))
            {
                // Without an absolute URI nobody is asked: a dialog would wait for a click.
                Task asked = Task.Run(() => MagiErrorHandler.ShowErrorReportOptions(new MagiErrorReport()));
                // Task.WhenAny returns whichever task finishes first, so the 5 second delay only
                // wins if the call blocked.
                Assert.Same(asked, await Task.WhenAny(asked, Task.Delay(5000)));
                // Nor is a report sent: a URI that is not well formed counts as none.
                MagiErrorHandler.SendErrorReport(new MagiErrorReport(), server.Url + "no report");

                // With a well-formed absolute URI, the report goes there and carries the stored
                // client ID along with its own Browser value.
                MagiErrorHandler.SendErrorReport(new MagiErrorReport { Browser = "browser1" }, server.Url + "report");
                // TryTake waits up to 10 seconds for the listener thread to record the request.
                // Item1 is the content type and Item2 the body.
                Assert.True(server.Requests.TryTake(out Tuple<string, string> request, 10000));
                Assert.StartsWith("application/json", request.Item1);
                JObject json = JObject.Parse(request.Item2);
                Assert.Equal("client-1", (string)json["ClientID"]);
                Assert.Equal("browser1", (string)json["Browser"]);

                registry.ErrorReportURI = server.Url + "report";
                // With no URI argument, the stored ErrorReportURI is used, which is now absolute.
                MagiErrorHandler.SendErrorReport(new MagiErrorReport { ErrorDescription = "disk full" });
                Assert.True(server.Requests.TryTake(out request, 10000));
                Assert.Equal("disk full", (string)JObject.Parse(request.Item2)["ErrorDescription"]);
                // Nothing else arrived, so the earlier call to the "no report" URI sent nothing.
                Assert.Empty(server.Requests);
            }
        }
    }
}
