/*
 * Tests the services behind the portal browser window: URL settings and host checks, the
 * route-keeping URI builder, the mapping of page function names, culture switching, completion of
 * connection info, and the texts for every resource code. None of these needs a window or a
 * server; the URLs come from ConfigManager's settings.
 */
using System;
using System.Globalization;
using System.Linq;
using MagiQpdSrv;
using RenriRix;
using RenriRix.Data;
using RenriRix.Enums;
using RenriRix.Exceptions;
using RenriRix.Utils;
using Xunit;

namespace DalneNex.Tests.RenriRix
{
    /// <summary>
    /// The services the portal browser window calls; the window itself is WPF and not run here.
    /// </summary>
    public class BrowserServicesTests
    {
        [Fact]
        public void ConfigManagerAnswersTheAddInsKeysFromItsSettingsFile()
        {
            // Each named page in the settings points at the loopback address, so no test reaches
            // an outside host.
            foreach (string key in new[] { "DalnebexMCST", "PlainRevitLandingPage", "DalnebexMCSTHelp", "SearchProductsHelp" })
                Assert.StartsWith("http://127.0.0.1:", ConfigManager.GetUrl(key));
            // An unknown key gives null rather than an exception.
            Assert.Null(ConfigManager.GetUrl("NoSuchPage"));
            // The landing page is one the browser may stay on.
            Assert.Contains(InternetUtils.GetHost(ConfigManager.GetUrl(DalneNexUrl.LandingPage)), ConfigManager.GetValidUrlHostSet());
            // GetHost returns empty text for a string that is not a URL, so the host set never
            // needs a null check.
            Assert.Equal(string.Empty, InternetUtils.GetHost("not a url"));
        }

        [Fact]
        public void AngularUriBuilderKeepsTheRoute()
        {
            // Uri lowercases the host, while the "#/connect/product" route and its query are kept
            // as written.
            Assert.Equal("https://portal.example/#/connect/product?id=1", new AngularUriBuilder("https://Portal.example/#/connect/product?id=1").ToString());
            // An address with no path gets the root "/".
            Assert.Equal("http://127.0.0.1:8080/", new AngularUriBuilder("http://127.0.0.1:8080").ToString());
        }

        [Fact]
        public void FunctionNamesOfThePageAreMapped()
        {
            // Names map to FunctionCall regardless of the case of the first letter; an unknown
            // name, a numeric string and null all give the default passed in.
            Assert.Equal(FunctionCall.InsertProduct, "insertProduct".TryGetFunction(FunctionCall.Unknown));
            Assert.Equal(FunctionCall.SelectionToolInsertSet, "SelectionToolInsertSet".TryGetFunction(FunctionCall.Unknown));
            Assert.Equal(FunctionCall.Unknown, "deleteProduct".TryGetFunction(FunctionCall.Unknown));
            Assert.Equal(FunctionCall.Unknown, "2".TryGetFunction(FunctionCall.Unknown));
            Assert.Equal(FunctionCall.Cancel, ((string)null).TryGetFunction(FunctionCall.Cancel));
        }

        [Fact]
        public void CultureIsSetRestoredAndABadOneFlagged()
        {
            // Saved so that Dispose can be shown to restore the UI culture.
            CultureInfo before = CultureInfo.CurrentUICulture;
            // While it lives, CultureSettings sets both the UI culture and the formatting culture.
            using (CultureSettings settings = new CultureSettings("de-DE"))
            {
                Assert.Equal("de-DE", CultureInfo.CurrentUICulture.Name);
                Assert.Equal("de-DE", CultureInfo.CurrentCulture.Name);
                Assert.False(settings.LocalizationFailedErrorMessage);
            }
            Assert.Equal(before, CultureInfo.CurrentUICulture);

            // An unknown name sets the flag and leaves both cultures as they were, without
            // throwing.
            using (CultureSettings settings = new CultureSettings("no such culture"))
            {
                Assert.True(settings.LocalizationFailedErrorMessage);
                Assert.Equal(before, CultureInfo.CurrentUICulture);
            }
        }

        [Fact]
        public void ConnectionInfoIsCompletedForTheUrl()
        {
            DalneNexConnectionInfo info = new DalneNexConnectionInfo
            {
                Application = "magicad",
                LandingPageKey = "DalnebexMCST",
                VentilationUnits = new PresentationUnits { DpUnit = unitId.UID_PRESSURE_PA_32700 },
            };
            // Completion runs under fr-FR so that the language it records can be checked
            // afterwards.
            using (new CultureSettings("fr-FR"))
                ConnectionInfoHandler.CompleteDalneNexConnectionInfo(info);
            // The controller version is the version of the assembly that holds ConfigManager.
            Assert.Equal(typeof(ConfigManager).Assembly.GetName().Version.ToString(), info.ControllerVersion);
            Assert.Equal("fr-FR", info.Language);
            Assert.True(info.IsBelviLixUser());
            // An info with only a different Application value does not count as a BelviLix user.
            Assert.False(new DalneNexConnectionInfo { Application = "revit" }.IsBelviLixUser());
        }

        [Fact]
        public void EveryCodeHasItsTextsAndAnErrorCarriesItsLogText()
        {
            // Walks every value of the enum, so adding a code without both its UI text and its log
            // text fails here; the message names the code.
            foreach (ResourceCode code in Enum.GetValues(typeof(ResourceCode)).Cast<ResourceCode>())
            {
                Assert.False(string.IsNullOrEmpty(ResourceHandler.GetTextResourceUI(code)), code + " UI");
                Assert.False(string.IsNullOrEmpty(ResourceHandler.GetTextResourceLog(code)), code + " log");
            }
            Assert.Equal(ErrorLevel.FATAL, ResourceCode.FatalErrorEORuntime.ToErrorLevel());
            Assert.Equal(ErrorLevel.WARNING, ResourceCode.WarningDNS.ToErrorLevel());

            GALSARENException error = ErrorHandler.CreateGALSARENException(ResourceCode.WarningCacheClearFailed, new InvalidOperationException());
            // The exception message is the code's log text, not the inner exception's message.
            Assert.Equal(ResourceHandler.GetTextResourceLog(ResourceCode.WarningCacheClearFailed), error.Message);
        }
    }
}
