/*
 * Tests GALSARENRevitUtils and MagiCADChecker against a MagiCAD settings key in the current user's
 * registry and a MagiCAD add-in manifest in the shared add-ins folder for a test Revit version. It
 * also tests the Transaction.Do and GroupTransaction helpers against a bare document. Each test
 * instance creates the registry key when it is constructed. Dispose removes that key, the key that
 * saving a language writes, and the folders the manifest needed. LoadMagiCAD points the manifest
 * at the real MagiCAD application assembly, which the tests expect to count as loaded.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using DalneNex.Connect.Revit;
using DalneNex.Connect.Revit.Extensions;
using MagiCAD.Plugins.McRevClient;
using Microsoft.Win32;
using Progman.MagiCAD.API;
using Xunit;

namespace DalneNex.Tests.Revit
{
    /// <summary>
    /// MagiCAD as the utilities find it for a Revit version: its manifest in the shared add-ins
    /// folder (Mono's common application data, /usr/share) and its settings in the registry.
    /// </summary>
    [Collection("Revit")]
    public class RevitUtilsTests : IDisposable
    {
        private const string Version = "2093";
        private const string MagiCADSettings = "SOFTWARE\\Welvidor Oy\\MagiCAD-RS\\2094_r2093";
        private static readonly string autodesk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk");
        /// <summary>
        /// Read before any test writes, so Dispose knows whether the whole Autodesk folder is the
        /// test's to delete or only the version's add-ins folder.
        /// </summary>
        private readonly bool autodeskExisted = Directory.Exists(autodesk);
        private readonly string addins = Path.Combine(autodesk, "Revit", "Addins", Version);
        /// <summary>
        /// Creating the key as the instance is made gives each test an existing key to write values
        /// into.
        /// </summary>
        private readonly RegistryKey magiCAD = Registry.CurrentUser.CreateSubKey(MagiCADSettings);

        public void Dispose()
        {
            magiCAD.Dispose();
            // Passing false keeps the delete from throwing when the key is already gone.
            Registry.CurrentUser.DeleteSubKeyTree(MagiCADSettings, false);
            Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\Welvidor Oy\\DalneNex Connect", false);
            string created = autodeskExisted ? addins : autodesk;
            if (Directory.Exists(created))
            {
                Directory.Delete(created, true);
            }
        }

        private void WriteMagiCADAddin(string assembly)
        {
            Directory.CreateDirectory(addins);
            // A minimal manifest that names only the assembly path.
            File.WriteAllText(Path.Combine(addins, "MagiCAD.addin"), $"<RevitAddIns><AddIn Type=\"Application\"><Assembly>{assembly}</Assembly></AddIn></RevitAddIns>");
        }

        private void LoadMagiCAD() => WriteMagiCADAddin(typeof(MagiCADApplication).Assembly.ManifestModule.FullyQualifiedName);

        [Fact]
        public void TheUILanguageIsMagiCADsWhenItsAddinIsLoadedElseRevits()
        {
            magiCAD.SetValue("InterfaceLng", 1515);
            // While no add-in is loaded, the language follows Revit's German even though the
            // registry holds a value.
            Assert.Equal("de-DE", GALSARENRevitUtils.GetUILanguage(Version, LanguageType.German));

            WriteMagiCADAddin("/nowhere/MagiCAD.dll");
            // A manifest pointing at a path with no assembly doesn't count as loaded.
            Assert.False(GALSARENRevitUtils.IsMagiCADLoaded(Version));
            LoadMagiCAD();
            Assert.True(GALSARENRevitUtils.IsMagiCADLoaded(Version));
            // Once MagiCAD is loaded, the language is expected to come from the registry value
            // instead.
            Assert.Equal("fr", GALSARENRevitUtils.GetUILanguage(Version, LanguageType.German));
        }

        [Fact]
        public void MagiCADsVersionIsReadOnlyWhileItIsNotLoadedAndFrom2017UROn()
        {
            magiCAD.SetValue("CurrentVersion", "2019 UR-2");
            Assert.Equal("2019 UR-2", GALSARENRevitUtils.GetMagiCADVersion(Version));
            magiCAD.SetValue("CurrentVersion", "2016 UR-1");
            // A version before 2017 UR is expected to read as empty.
            Assert.Equal(string.Empty, GALSARENRevitUtils.GetMagiCADVersion(Version));
            magiCAD.SetValue("CurrentVersion", "2019 UR-2");
            LoadMagiCAD();
            // With MagiCAD loaded, the same accepted version also reads as empty.
            Assert.Equal(string.Empty, GALSARENRevitUtils.GetMagiCADVersion(Version));
        }

        [Fact]
        public void TheApisLanguageIsSavedForTheRevitVersion()
        {
            new RevitSession(magiCAD: true).MagiCAD.Access.Info.UiLanguage = "sv-SE";

            // The static API access is passed, and the language set through the session's service
            // is expected to reach the registry through it.
            GALSARENRevitUtils.SaveMagiCADLanguage(McRevApiClient.ApiAccess, Version);

            // The value name embeds the Revit version, here MCREV_2093_lang.
            Assert.Equal("sv-SE", Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Welvidor Oy\\DalneNex Connect", "MCREV_2093_lang", null));
        }

        [Fact]
        public void TheCloudTabFollowsBit8OfTheUserPreferencesOfALoadedMagiCAD()
        {
            magiCAD.SetValue("CurrentVersion", "2019 UR-2");
            magiCAD.SetValue("userPreferences", 1);
            MagiCADChecker checker = new MagiCADChecker(Version, "Tests");
            // While MagiCAD isn't loaded, the tab is expected to show even though bit 8 of the
            // preference value 1 is clear.
            Assert.True(checker.ShowCloudTab());

            LoadMagiCAD();
            // The same checker answers differently after loading, so it reads the state on each
            // call; the value 1 has bit 8 clear.
            Assert.False(checker.ShowCloudTab());
            magiCAD.SetValue("userPreferences", 257);
            // 257 is 256 plus 1, so bit 8 is set.
            Assert.True(checker.ShowCloudTab());
        }

        [Fact]
        public void DoCommitsTheChangeOrRollsItBackAndRethrows()
        {
            Document document = new Document();
            Level kept = new Transaction(document, "Keep").Do(() => new Level(document, "Kept"));
            Level lost = null;

            // lost is assigned before the throw, so its ID is still known after the rollback.
            Assert.Throws<InvalidOperationException>(() => new Transaction(document, "Lose").Do(() =>
            {
                lost = new Level(document, "Lost");
                throw new InvalidOperationException();
            }));
            Assert.Same(kept, document.GetElement(kept.Id));
            Assert.Null(document.GetElement(lost.Id));
        }

        [Fact]
        public void AGroupKeepsItsChangesUndoesThemQuietlyOnCancelAndRethrowsOtherErrors()
        {
            Document document = new Document();
            GroupTransaction.MakeTransaction(document, "Keep", () => new Transaction(document, "A").Do(() => new Level(document, "Kept")));
            // Cancelling is expected to undo the inner transaction's level without throwing out of
            // MakeTransaction.
            GroupTransaction.MakeTransaction(document, "Cancel", () =>
            {
                new Transaction(document, "B").Do(() => new Level(document, "Cancelled"));
                throw new TransactionCancelledException();
            });
            // Any other error undoes the group's work and is rethrown.
            Assert.Throws<InvalidOperationException>(() => GroupTransaction.MakeTransaction(document, "Fail", () =>
            {
                new Transaction(document, "C").Do(() => new Level(document, "Failed"));
                throw new InvalidOperationException();
            }));

            Assert.Equal(new[] { "Kept" }, new FilteredElementCollector(document).OfClass(typeof(Level)).Select(l => l.Name));
        }
    }
}
