/*
 * Tests ProductSelection, the command's link between Revit and the product browser. The tests
 * cover which button its class name makes active, the connection settings Initialize fills from
 * MagiCAD's API, and the JSON that SelectDucts hands to the browser.
 * ConnectionSettings.UpdateSettings is checked directly for plain Revit. The Selection subclass
 * exposes the protected jsonData so the duct tests can read what would be sent.
 */
using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using DalneNex.Connect.Common;
using DalneNex.Connect.Revit;
using MagiCAD.Plugins.MagiDefines;
using MagiCAD.Plugins.Models;
using Progman.MagiCAD.API.V1;
using RenriRix;
using Xunit;

namespace DalneNex.Tests.Revit
{
    [Collection("Revit")]
    public class ProductSelectionTests
    {
        /// <summary>
        /// The command's product selection, with the data it passes to the browser in view.
        /// </summary>
        private class Selection : ProductSelection
        {
            public Selection(ApplicationSettings settings, string className) : base(settings, className)
            {
            }

            /// <summary>
            /// Exposes the browser data the base class last built.
            /// </summary>
            public string BrowserData => jsonData;
        }

        [Fact]
        public void TheCommandsButtonGetsTheMagiCADApisVersionLanguageMarketAreaAndUnits()
        {
            RevitSession revit = new RevitSession(magiCAD: true);
            ApiInfo info = revit.MagiCAD.Access.Info;
            // The API's info and active units are set before Initialize, so the button's settings
            // can be checked against them.
            info.MagiCADVersion = "181";
            info.UiLanguage = "fi-FI";
            info.MarketArea = "FI";
            info.ActiveUnits().DuctingUnits.QvUnit = 10701;
            info.ActiveUnits().RadiatorUnits.PowerUnit = 20300;
            // A second MagiCAD button that isn't the command's; the test expects it to keep MRV171
            // rather than take the API's version.
            RevitButton other = revit.AddButton("Tests.Other", true);

            Assert.True(new ProductSelection(revit.Settings, RevitSession.ClassName).Initialize(revit.CommandData()));

            ConnectionSettings connection = revit.Button.ConnSettings;
            // The API's version 181 is expected to come through prefixed as MRV181.
            Assert.Equal(new[] { "magicad", "MRV181", "fi-FI", "FI" }, new[] { connection.Application, connection.AppVersion, connection.Language, connection.MarketArea });
            Assert.Equal(10701, (int)connection.VentilationUnits.qvUnit);
            Assert.Equal(20300, (int)connection.RadiatorUnits.PowerUnit);
            Assert.Equal("MRV171", other.ConnSettings.AppVersion);
        }

        [Fact]
        public void PlainRevitTakesItsVersionFromTheTableAndTheLandingPageOnlyForHoods()
        {
            // With no MagiCAD, the settings come from the Revit application's version and language
            // and from the application type.
            ConnectionSettings known = ConnectionSettings.UpdateSettings(null, new ConnectionSettings(), new Application("2018", LanguageType.German), CommonSettings.ApplicationType.Plugin);
            ConnectionSettings unknown = ConnectionSettings.UpdateSettings(null, new ConnectionSettings(), new Application("2025", LanguageType.Dutch), CommonSettings.ApplicationType.Hood);

            // Revit 2018 is expected to map to CRV171, and as a plugin it gets no landing page
            // key.
            Assert.Equal(new[] { "revit", "CRV171", "revit_2018", "de-DE", null }, new[] { known.Application, known.AppVersion, known.Platform, known.Language, known.LandingPageKey });
            // The test treats 2025 as a version missing from the table and expects CRV162; as a
            // hood application it gets the plain Revit landing page.
            Assert.Equal(new[] { "revit", "CRV162", "revit_2025", "nl-NL", "PlainRevitLandingPage" }, new[] { unknown.Application, unknown.AppVersion, unknown.Platform, unknown.Language, unknown.LandingPageKey });
        }

        [Fact]
        public void TheCommandsClassNamePicksItsButtonAndTheCacheGoesUnderTemp()
        {
            RevitSession revit = new RevitSession();
            // Another button is added after the command's, so the match must go by class name, not
            // by position.
            revit.AddButton("Tests.Other", true);

            new ProductSelection(revit.Settings, RevitSession.ClassName);
            Assert.Same(revit.Button, revit.Settings.ActiveSettings);
            // The cache folder is expected under the system temp path.
            Assert.Equal(Path.Combine(Path.GetTempPath(), revit.Settings.CacheFolder), ConfigManager.GALSARENTempPath);

            // A class name that no button has leaves no active settings.
            new ProductSelection(revit.Settings, "Tests.Unknown");
            Assert.Null(revit.Settings.ActiveSettings);
        }

        [Fact]
        public void SelectDuctsAddsThePickedDuctsSupplyAndExtractAirToTheBrowserData()
        {
            RevitSession revit = new RevitSession();
            // A 12.4 m supply duct of 400 mm height and a 0.4 m extract duct of 300 mm height,
            // each connected to a terminal.
            MEPCurve supply = revit.Duct(DuctSystemType.SupplyAir, FlowDirectionType.In, 12.4, 400);
            MEPCurve extract = revit.Duct(DuctSystemType.ReturnAir, FlowDirectionType.Out, 0.4, 300);
            Selection selection = new Selection(revit.Settings, RevitSession.ClassName);
            selection.Initialize(revit.CommandData());
            // Both duct IDs are queued as one pick for SelectDucts to consume.
            revit.UIDocument.Selection.Picks.Enqueue(new[] { supply.Id, extract.Id });

            selection.SelectDucts();

            // The air sides of the two ducts give the sums; they are sent rounded to whole numbers,
            // and a sum that rounds to 0 is sent empty.
            AirSides sides = new AirSides();
            // These are the same figures as the ducts, so the expected sums come from AirSides
            // itself rather than from hard-coded numbers.
            sides.AddSystem("supply", EWA_SystemType.SUPPLY, 12.4, 400);
            sides.AddSystem("extract", EWA_SystemType.EXTRACT, 0.4, 300);
            // Math.Round rounds halves to even by default, so a sum of 0.5 also rounds to 0 and is
            // sent empty.
            Func<double, string> sent = sum => Math.Round(sum) == 0 ? "" : Math.Round(sum).ToString();
            Assert.Equal($"{{\"fan\":{{\"supplyairflow\":\"{sent(sides.SupplyAirSide.SumAirFlowValues())}\",\"supplypressuredrop\":\"{sent(sides.SupplyAirSide.SumPressureDropValues())}\"," +
                $"\"extractairflow\":\"{sent(sides.ExtractAirSide.SumAirFlowValues())}\",\"extractpressuredrop\":\"{sent(sides.ExtractAirSide.SumPressureDropValues())}\"}}}}", selection.BrowserData);
        }

        [Fact]
        public void SelectDuctsCancelledWithEscGivesEmptyValues()
        {
            RevitSession revit = new RevitSession();
            Selection selection = new Selection(revit.Settings, RevitSession.ClassName);
            selection.Initialize(revit.CommandData());

            // Nothing is queued for picking, which the test treats as the user pressing Esc.
            selection.SelectDucts();

            Assert.Equal("{\"fan\":{\"supplyairflow\":\"\",\"supplypressuredrop\":\"\",\"extractairflow\":\"\",\"extractpressuredrop\":\"\"}}", selection.BrowserData);
        }
    }
}
