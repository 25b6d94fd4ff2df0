/*
 * Tests inserting a kitchen hood, built from two selection-tool products, into a fresh Revit
 * session. The hood has an extract part with two ports and a supply part with one. The constructor
 * makes the session's supply and extract duct systems and a hood that names them by unique ID.
 * Each test then calls InsertHood, which runs ProductCreator.InsertHood and returns every family
 * instance left in the document. The tests cover placing the hood at a picked point, importing it
 * at a stored millimetre position on a chosen level, and cancelling placement.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using DalneNex.Connect.Common.Models;
using DalneNex.Connect.Revit;
using MagiCAD.Plugins;
using MagiQpdSrv;
using RenriRix.Data;
using Xunit;

namespace DalneNex.Tests.Revit
{
    /// <summary>
    /// A hood of an extract part with two ports and a supply part with one.
    /// </summary>
    [Collection("Revit")]
    public class HoodTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own session and hood.
        /// </summary>
        private readonly RevitSession revit = new RevitSession();
        private readonly KitchenHood hood;

        public HoodTests()
        {
            MechanicalSystem supply = revit.DuctSystem(DuctSystemType.SupplyAir);
            MechanicalSystem extract = revit.DuctSystem(DuctSystemType.ReturnAir);
            // Two ports give the extract record connection ports 1 and 2; the supply part made
            // below gets the default of one.
            SelectionToolProductData extractPart = RevitSession.Product(partClassId.PCId_KitchenHood, "KH-1", "HOOD 1", 2);
            // Product sets every class name to dType, and only this extract part gets another; the
            // first test expects both of its connectors on the ReturnAir system.
            extractPart.ClassName = "dExtractType";
            hood = new KitchenHood
            {
                BottomLevelOfTheHood = 2100,
                ExtractAirflow = 150,
                SupplyAirflow = 60,
                ExtractSystemID = extract.UniqueId,
                SupplySystemID = supply.UniqueId,
                Systems = new[] { supply, extract }.Select(s => new MagiCADProjectSystem { ID = s.UniqueId, Name = s.Name }).ToList(),
                SelectionToolProductDatas = new SelectionToolProductDatas
                {
                    ProductDataList = new List<SelectionToolProductData> { extractPart, RevitSession.Product(partClassId.PCId_AirTerminal, "AT-1", "SUPPLY 1") }
                }
            };
        }

        private FamilyInstance[] InsertHood(bool isImport)
        {
            // No single product is passed, since the hood carries both of its products.
            new ProductCreator(revit.Settings, revit.Application, revit.UIDocument, null).InsertHood(hood, isImport);
            return revit.All<FamilyInstance>();
        }

        private static double OffsetMm(Element part)
        {
            // The offset is stored in Revit's internal feet; converting it to millimetres lets it
            // be compared with BottomLevelOfTheHood, 2100.
            return UnitUtils.ConvertFromInternalUnits(part.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM).AsDouble(), DisplayUnitType.DUT_MILLIMETERS);
        }

        [Fact]
        public void APlacedHoodGetsItsOffsetSystemsAirflowsAndAssembly()
        {
            // One point is queued for the placement, and both parts are expected at its Y of 4.
            revit.UIDocument.Placements.Enqueue(new[] { new XYZ(3, 4, 0) });

            FamilyInstance[] parts = InsertHood(false);

            // Sorting makes the family check independent of collector order, while the part names
            // below are expected in product-list order.
            Assert.Equal(new[] { "HOOD 1", "SUPPLY 1" }, revit.All<Family>().Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(new[] { "KH-1", "AT-1" }, parts.Select(p => p.Name));
            Assert.All(parts, p =>
            {
                Assert.Equal(4, ((LocationPoint)p.Location).Point.Y);
                Assert.Equal(revit.Level.Id, p.LevelId);
                Assert.Equal(2100, OffsetMm(p), 6);
            });
            // Each part's connector system names are joined with spaces. The extract part's two
            // both give ReturnAir and the supply part's one gives SupplyAir, the names that
            // DuctSystem takes from the enum.
            Assert.Equal(new[] { "ReturnAir ReturnAir", "SupplyAir" },
                parts.Select(p => string.Join(" ", p.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Select(c => c.MEPSystem?.Name))));
            // Flows are converted from internal units to litres per second and rounded to 6
            // places, so conversion error can't fail the match with 150 and 60.
            Assert.Equal(new[] { 150.0, 60.0 },
                parts.Select(p => System.Math.Round(UnitUtils.ConvertFromInternalUnits(p.LookupParameter("MC Ventilation Flow").AsDouble(), DisplayUnitType.DUT_LITERS_PER_SECOND), 6)));
            AssemblyInstance assembly = Assert.Single(revit.All<AssemblyInstance>());
            Assert.Equal((int)BuiltInCategory.OST_DuctTerminal, assembly.Category.Id.IntegerValue);
        }

        [Fact]
        public void AnImportedHoodGoesToItsPositionInMillimetresOnTheSelectedLevel()
        {
            Level upper = revit.Change(() => new Level(revit.Document, "Level 2"));
            hood.Position = new Position { X = 1000, Y = 2000, Z = 500 };
            hood.SelectedLevel = upper.Id.ToString();

            FamilyInstance[] parts = InsertHood(true);

            Assert.All(parts, p =>
            {
                // An X of 1000 mm is 1 m, which is 3.28084 in Revit's internal feet.
                Assert.Equal(3.28084, ((LocationPoint)p.Location).Point.X, 5);
                Assert.Equal(upper.Id, p.LevelId);
            });
            // The imported position holds the height already, so neither part is offset.
            Assert.Equal(new[] { 0.0, 0.0 }, parts.Select(p => System.Math.Round(OffsetMm(p), 6)));
            Assert.Single(revit.All<AssemblyInstance>());
        }

        [Fact]
        public void ACancelledPlacementUndoesTheWholeHoodWithoutAnError()
        {
            // Nothing is queued for placement here; the test expects no parts, no families and no
            // exception.
            Assert.Empty(InsertHood(false));
            Assert.Empty(revit.All<Family>());
            // The two systems made in the constructor were committed beforehand and survive the
            // undo.
            Assert.Equal(2, revit.All<MechanicalSystem>().Length);
        }
    }
}
