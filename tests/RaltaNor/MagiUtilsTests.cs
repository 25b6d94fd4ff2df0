/*
 * Tests the MagiUtils helpers: cleaning file names, deleting with a reported outcome, formatting
 * with a fallback, mapping years to registry values, the required-version check against a local
 * HTTP server, and the checks for the local server and tray programs. The helpers read their
 * settings from the values that MagiRegistry writes just before each call.
 */
using System;
using System.IO;
using RaltaNor;
using Xunit;

namespace DalneNex.Tests.RaltaNor
{
    [Collection("RaltaNor")]
    public class MagiUtilsTests
    {
        public MagiUtilsTests()
        {
            TestRegistry.Reset();
        }

        [Fact]
        public void SafeNamesReplaceWhatANameCannotHold()
        {
            // Path separators and the comma become underscores; the extension's dot is kept.
            Assert.Equal("a_b_c.txt", MagiUtils.GetSafeFileName("a/b,c.txt"));
            // For family names, angle and square brackets become parentheses, and a dot before the
            // last one becomes an underscore. The rule applies whether or not there is an
            // extension.
            Assert.Equal("Valve(DN50)_v2.rfa", MagiUtils.GetSafeRfaName("Valve<DN50>.v2.rfa"));
            Assert.Equal("Valve(DN50)_v2", MagiUtils.GetSafeRfaName("Valve[DN50]_v2"));
            // Passing true gives GetSafeFileName the same treatment: braces become parentheses and
            // the inner dot becomes an underscore.
            Assert.Equal("a_b(c)_d.rfa", MagiUtils.GetSafeFileName("a/b{c}.d.rfa", true));
            Assert.Equal("a_b(c).rfa", MagiUtils.GetSafeFileName(@"a\b{c}.rfa", true));
        }

        [Fact]
        public void TryDeleteTellsWhetherTheFileOrFolderIsGone()
        {
            string folder = Path.Combine(Path.GetTempPath(), "raltanor-" + Guid.NewGuid().ToString("N"));
            string file = Path.Combine(folder, "a.txt");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(file, "x");

            // Deleting a file that is already gone still returns true, while TryDelete on a folder
            // returns false and leaves it.
            Assert.True(MagiUtils.TryDelete(file));
            Assert.True(MagiUtils.TryDelete(file));
            Assert.False(MagiUtils.TryDelete(folder));
            // TryDeleteFolder removes the folder even though it holds a subfolder, then returns
            // false once the folder no longer exists.
            Assert.True(MagiUtils.TryDeleteFolder(folder));
            Assert.False(MagiUtils.TryDeleteFolder(folder));
        }

        [Fact]
        public void SafeFormatFallsBackAndAutoCADYearsMapToReleases()
        {
            Assert.Equal("/s.exe not found", "{0} not found".SafeFormat("fallback", "/s.exe"));
            // Two placeholders with one argument would make the format fail, so the fallback text
            // is returned instead of an exception.
            Assert.Equal("fallback", "{0} not {1}".SafeFormat("fallback", "/s.exe"));
            Assert.Equal("19.1", MagiUtils.AutoCADVersionToRegistryValue("2014"));
            // A listed year maps to its registry value string; an unlisted year gives null.
            Assert.Null(MagiUtils.AutoCADVersionToRegistryValue("2030"));
        }

        [Fact]
        public void MC4WNeedsAnUpdateWhenTheRequiredVersionIsNewer()
        {
            // The server answers every request with the JSON string "2.1", which is the required
            // version.
            using (var server = new LocalHttp("\"2.1\""))
            {
                var registry = new MagiRegistry { CheckRequiredVersionURI = server.Url, InstalledVersion = new Version(2, 0, 5) };
                // 2.0.5 is below the required 2.1, so an update is needed; the equal version below
                // needs none.
                Assert.True(MagiUtils.DoesMC4WRequireUpdate());
                registry.InstalledVersion = new Version(2, 1);
                Assert.False(MagiUtils.DoesMC4WRequireUpdate());

                // Without an answer 1.0 is required.
                registry.CheckRequiredVersionURI = "";
                registry.InstalledVersion = new Version(0, 9);
                Assert.True(MagiUtils.DoesMC4WRequireUpdate());
            }
        }

        [Fact]
        public void NothingAnswersOnThePipesAndMissingProgramsAreNamed()
        {
            // Neither program exists at these paths, and none runs during the test.
            new MagiRegistry { LocalServerPath = "/nowhere/server.exe", SystemTrayPath = "/nowhere/tray.exe" };

            Assert.False(MagiUtils.LocalServerIsAlive());
            Assert.False(MagiUtils.SysTrayIsAlive());
            // The Ensure methods throw a plain Exception whose message names the stored path when
            // the program file is absent.
            Assert.Equal("Local server application not found in /nowhere/server.exe", Assert.Throws<Exception>(() => MagiUtils.EnsureLocalServerIsRunning()).Message);
            Assert.Equal("System tray application not found in /nowhere/tray.exe", Assert.Throws<Exception>(() => MagiUtils.EnsureSystrayIsRunning()).Message);
        }
    }
}
