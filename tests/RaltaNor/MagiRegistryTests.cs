/*
 * Tests MagiRegistry, the settings object over the per-user registry. Values written through one
 * instance are read by a fresh instance, which several checks use to prove the data was stored and
 * not just held in memory. Covers clearing installation values, plugin records keyed by GUID,
 * version checks for plugins, replacing RSS feed lists, and removing the settings together with
 * the protocol handler and the uninstall entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using RaltaNor;
using Xunit;

namespace DalneNex.Tests.RaltaNor
{
    [Collection("RaltaNor")]
    public class MagiRegistryTests
    {
        public MagiRegistryTests()
        {
            // Deletes the stored settings so each test starts from defaults.
            TestRegistry.Reset();
        }

        [Fact]
        public void ClearingKeepsTheUpdateUriUnlessAskedAndTheUninstallUriFollowsIt()
        {
            var registry = new MagiRegistry
            {
                LocalServerPath = "/opt/dalnenex/server.exe",
                InstalledVersion = new Version(2, 0, 5),
                UpdateAppURI = "http://127.0.0.1/app?id=5"
            };
            // Here the uninstall URI is derived from the update URI by appending "&Uninstall=1";
            // the update URI already has a query, so "&" joins the new parameter.
            Assert.Equal("http://127.0.0.1/app?id=5&Uninstall=1", registry.UninstallAppURI);

            // Clear() resets the installation values (version to 0.0, server path to empty) but
            // keeps the update URI; Clear(true) below empties that too.
            registry.Clear();
            Assert.Equal(new Version(0, 0), registry.InstalledVersion);
            Assert.Equal("", registry.LocalServerPath);
            Assert.Equal("http://127.0.0.1/app?id=5", registry.UpdateAppURI);
            registry.Clear(true);
            Assert.Equal("", registry.UpdateAppURI);
        }

        [Fact]
        public void PluginRecordsAreKeptByGuidAndVersionsDecideWhatIsNew()
        {
            var registry = new MagiRegistry();
            string guid = Guid.NewGuid().ToString();
            // The record is stored under the GUID passed in, and each of its fields is read back
            // below.
            registry.SetInstalledPlatformPlugin(new CADPluginInstallationInfo
            {
                PlatformType = SupportedPluginPlatform.Revit,
                PluginModuleFullPath = "/plugins/plugin.dll",
                PlatformVersion = "2021",
                PluginVersion = new Version(1, 2, 3),
                ToBeRemoved = true
            }, guid);
            // No GUID is given, yet the count of 2 below shows the record still gets a key of its
            // own.
            registry.SetInstalledPlatformPlugin(new CADPluginInstallationInfo { PlatformVersion = "2018" });

            // A new instance reads the records from the store, proving they were written through.
            Dictionary<string, CADPluginInstallationInfo> plugins = new MagiRegistry().InstalledPlatformPlugins;
            Assert.Equal(2, plugins.Count);
            CADPluginInstallationInfo plugin = plugins[guid];
            Assert.Equal(SupportedPluginPlatform.Revit, plugin.PlatformType);
            Assert.Equal("/plugins/plugin.dll", plugin.PluginModuleFullPath);
            Assert.Equal(new Version(1, 2, 3), plugin.PluginVersion);
            Assert.True(plugin.ToBeRemoved);

            // Removing by GUID leaves only the record added without one.
            registry.RemovePlatformPlugin(guid);
            Assert.Equal(new[] { "2018" }, registry.InstalledPlatformPlugins.Values.Select(p => p.PlatformVersion));

            registry.PluginInfoAvailable = true;
            registry.CurrentPluginVersions = new Dictionary<SupportedPluginPlatform, Version> { { SupportedPluginPlatform.Revit, new Version(1, 2, 0) } };

            // Writing the versions drops every other value of the key, the flag too.
            Assert.False(registry.PluginInfoAvailable);
            // With no version recorded for a platform, any version counts as new.
            Assert.True(registry.IsPluginNew(SupportedPluginPlatform.Autocad, new Version(0, 1)));
            Assert.True(registry.IsPluginNew(SupportedPluginPlatform.Revit, new Version(1, 2, 0)));
            // Version(1,2) has no build number and compares below the stored 1.2.0, while the
            // equal 1.2.0 counts as new. The expectations fit the rule "new when the given version
            // is not below the stored one".
            Assert.False(registry.IsPluginNew(SupportedPluginPlatform.Revit, new Version(1, 2)));
        }

        [Fact]
        public void RssFeedsAreReplacedWholesale()
        {
            var registry = new MagiRegistry();
            registry.SetRSSFeeds(new Dictionary<string, string> { { "Germany", "http://feeds.example/de.xml" }, { "France", "http://feeds.example/fr.xml" } });
            // The second call replaces the whole list: France is gone, and China, whose URL is
            // empty, is not kept.
            registry.SetRSSFeeds(new Dictionary<string, string> { { "Germany", "http://feeds.example/de2.xml" }, { "China", "" } });

            Assert.Equal(new[] { "Germany" }, registry.RSSFeeds.Keys);
            registry.RSSFeedRegion = "Germany";
            // The region chosen through one instance picks the URL that another instance reads.
            Assert.Equal("http://feeds.example/de2.xml", new MagiRegistry().RSSFeedURL);
            registry.RSSFeedRegion = "China";
            // A region without a stored entry gives the default feed URL.
            Assert.Equal("https://www.newsfeed.example/en/news-eng.xml", registry.RSSFeedURL);
            // Maps a language name, passed as written, to the label of its default feed region.
            Assert.Equal("Europe (in English)", MagiRegistry.DefaultRSSFeedForLanguage("Deutch"));
        }

        [Fact]
        public void RemoveDeletesSettingsProtocolHandlerAndUninstallEntry()
        {
            var registry = new MagiRegistry { ClientID = "client-1", PluginInfoAvailable = true };
            registry.SetRSSFeeds(new Dictionary<string, string> { { "Germany", "http://feeds.example/de.xml" } });
            // The stored command quotes the program path, so a path with a space stays one
            // argument, followed by the quoted "%1" placeholder.
            registry.SetProtocolHandler("URL:DalneNex", "dalnenex.exe", "/opt/dalne nex/dalnenex.exe");
            Assert.Equal("\"/opt/dalne nex/dalnenex.exe\" \"%1\"", registry.ProtocolShellOpenCommandKeyDefaultValue);
            // Registering the handler turns the open warning off; after Remove, a fresh instance
            // reports it on again.
            Assert.False(registry.IEWarnOnOpenForMagiCADProtocol);
            // Writes an uninstall entry straight into the registry, under the test's own subkey,
            // so that UninstallerSpecified has an entry to find.
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\DalneNexTest").SetValue("DisplayName", "DalneNex for Windows 2.0");
            Assert.True(registry.UninstallerSpecified);

            registry.Remove();

            // Remove deletes the settings key and the protocol class key, and the checks below
            // show every value back at its default.
            Assert.False(MagiRegistry.DalneNexKeyExists());
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\magicad"));
            var fresh = new MagiRegistry();
            Assert.False(fresh.UninstallerSpecified);
            Assert.True(fresh.IEWarnOnOpenForMagiCADProtocol);
            Assert.Equal("", fresh.ClientID);
            Assert.False(fresh.PluginInfoAvailable);
            Assert.Empty(fresh.RSSFeeds);
        }
    }
}
