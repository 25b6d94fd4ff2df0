/*
 * Checks MagiRegistry's language setting and CultureSetter against the test registry, which the
 * constructor resets before each test. CultureSetter switches both thread cultures to the stored
 * language for a using block. An unknown stored value reads as English, and LanguageChanged fires
 * only while monitoring is on. Dispose restores the thread cultures and clears the process-wide
 * defaults, so no test leaves a culture behind for the next.
 */
using System;
using System.Globalization;
using System.Threading;
using Microsoft.Win32;
using RaltaNor;
using Xunit;

namespace DalneNex.Tests.RaltaNor
{
    /// <summary>
    /// xUnit runs tests of one collection one at a time, which these need because they share the
    /// registry and thread cultures.
    /// </summary>
    [Collection("RaltaNor")]
    public class CultureAndMonitoringTests : IDisposable
    {
        /// <summary>
        /// Captured when the instance is built, before the test changes anything.
        /// </summary>
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        private readonly CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;

        public CultureAndMonitoringTests()
        {
            TestRegistry.Reset();
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = uiCulture;
            // Null defaults make new threads take the system culture again.
            CultureInfo.DefaultThreadCurrentCulture = null;
            CultureInfo.DefaultThreadCurrentUICulture = null;
        }

        [Fact]
        public void CultureSetterSetsTheStoredLanguageAndRestoresTheCultures()
        {
            var registry = new MagiRegistry { ActiveUILanguage = MagiRegistry.UILanguageEnum.German };
            // The French culture is set first so the restore can be told apart from the German
            // language set inside.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr");

            using (new CultureSetter(registry))
            {
                Assert.Equal("de", Thread.CurrentThread.CurrentCulture.Name);
                Assert.Equal("de", Thread.CurrentThread.CurrentUICulture.Name);
            }

            Assert.Equal("fr", Thread.CurrentThread.CurrentCulture.Name);
            Assert.Equal("fr", Thread.CurrentThread.CurrentUICulture.Name);
        }

        [Fact]
        public void AnUnknownStoredLanguageIsEnglish()
        {
            // xx-XX is not one of the known languages, so reading it falls back to English.
            Registry.CurrentUser.CreateSubKey(@"Software\Welvidor Oy\DalneNex for Windows").SetValue("ActiveUILanguage", "xx-XX");

            var registry = new MagiRegistry();
            Assert.Equal(MagiRegistry.UILanguageEnum.English, registry.ActiveUILanguage);
            Assert.Equal("English", registry.ActiveUILanguageDescription);
        }

        [Fact]
        public void LanguageChangesAreReportedWhileMonitoringIsOn()
        {
            var monitored = new MagiRegistry();
            var changed = new ManualResetEventSlim();
            monitored.LanguageChanged += (sender, e) => changed.Set();

            monitored.SetMonitoring(true);
            // A second MagiRegistry writes the value, so the change reaches the monitored instance
            // only through monitoring.
            new MagiRegistry().ActiveUILanguage = MagiRegistry.UILanguageEnum.French;
            Assert.True(changed.Wait(TimeSpan.FromSeconds(5)));

            monitored.SetMonitoring(false);
            changed.Reset();
            new MagiRegistry().ActiveUILanguage = MagiRegistry.UILanguageEnum.German;
            // With monitoring off, the next change raises nothing within one second.
            Assert.False(changed.Wait(TimeSpan.FromSeconds(1)));
        }
    }
}
