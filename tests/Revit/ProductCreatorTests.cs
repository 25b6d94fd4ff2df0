/*
 * Tests how ProductCreator.Insert routes a selection-tool product by the command button whose part
 * classes include it. With MagiCAD running, a button that uses MagiCAD sends the product to the
 * MagiCAD API's product dataset. A button that doesn't use MagiCAD builds a Revit family and
 * places an instance. An electrical product is first cut down to its chosen variant. In plain
 * Revit the command's own button is used, and new families are renamed away from same-named
 * families of other part classes.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using DalneNex.Connect.Revit;
using MagiQpd;
using MagiQpdSrv;
using Progman.MagiCAD.API.V1;
using Qbase;
using RenriRix.Data;
using Xunit;

namespace DalneNex.Tests.Revit
{
    [Collection("Revit")]
    public class ProductCreatorTests
    {
        /// <summary>
        /// Builds a new creator for each product against the session's settings, application and
        /// document, and returns the result of Insert.
        /// </summary>
        private static bool Insert(RevitSession revit, SelectionToolProductData product)
        {
            return new ProductCreator(revit.Settings, revit.Application, revit.UIDocument, product).Insert();
        }

        [Fact]
        public void WithMagiCADEachProductGoesTheWayOfTheButtonOfItsPartClass()
        {
            RevitSession revit = new RevitSession(magiCAD: true);
            RevitButton terminals = revit.AddButton("Tests.Terminals", true, partClassId.PCId_AirTerminal);
            RevitButton dampers = revit.AddButton("Tests.Dampers", false, partClassId.PCId_Damper);
            // One point is queued, and only the damper, which goes the Revit way, is expected to
            // use it.
            revit.UIDocument.Placements.Enqueue(new[] { new XYZ(1, 2, 0) });

            Assert.True(Insert(revit, RevitSession.Product(partClassId.PCId_AirTerminal, "AT-1", "ATD 100")));
            Assert.Same(terminals, revit.Settings.ActiveSettings);
            Assert.True(Insert(revit, RevitSession.Product(partClassId.PCId_Damper, "DM-1", "DMP 200")));
            Assert.Same(dampers, revit.Settings.ActiveSettings);

            ProductManagement magiCAD = revit.MagiCAD.Access.Api.ProductManagement;
            // Only the terminal reaches the MagiCAD dataset, keyed by its product ID.
            Assert.Equal(new[] { "AT-1" }, magiCAD.Dataset.Keys);
            Assert.Equal("DMP 200", Assert.Single(revit.All<Family>()).Name);
            Assert.Equal("DM-1", Assert.Single(revit.All<FamilyInstance>()).Name);
        }

        [Fact]
        public void AnElectricalProductIsFinalizedToItsVariantAndAddedAsIt()
        {
            RevitSession revit = new RevitSession(magiCAD: true);
            RevitButton lights = revit.AddButton("Tests.Lights", true, partClassId.PCId_Luminaire);
            SelectionToolProductData product = RevitSession.Product(partClassId.PCId_Luminaire, "L1", "LUM 1", 1, "L1-1", "L1-2");
            // The variant is one of the two size records that Product writes under L1.
            product.VariantID = "L1-2";

            Assert.True(Insert(revit, product));

            ProductManagement magiCAD = revit.MagiCAD.Access.Api.ProductManagement;
            CQbaseFile added = new CQbaseFile();
            added.readStreamBuffer(new MemoryStream(magiCAD.Dataset["L1-2"].QpdData));
            // The dataset entry is keyed by the variant, and its QPD data is expected to hold the
            // variant's record but neither the parent's nor the other size's.
            Assert.Equal(new[] { false, false, true }, new[] { "L1", "L1-1", "L1-2" }.Select(id => added.existRec(cid.Luminaire, id)));
            Assert.True(lights.ConnSettings.CreateFamilyDatabase);
            Assert.False(lights.ConnSettings.CreateSizeDatabase);
        }

        [Fact]
        public void InPlainRevitTheCommandsButtonMakesTheFamilyRenamedAwayFromOtherPartClassesAndPlacesIt()
        {
            RevitSession revit = new RevitSession();
            // Constructing a selection with the command's class name makes the command's button
            // active; the object itself isn't kept.
            new ProductSelection(revit.Settings, RevitSession.ClassName);
            // An existing ATD 100 family whose type is marked with the damper part class, so an
            // air terminal with the same code can't reuse that family.
            revit.Change(() => new FamilySymbol(new Family(revit.Document, "ATD 100", BuiltInCategory.OST_DuctTerminal), "Old")
                .AddParameter("MC Product Class", StorageType.Integer).Set((int)partClassId.PCId_Damper));
            revit.UIDocument.Placements.Enqueue(new[] { new XYZ(1, 2, 0) });

            Assert.True(Insert(revit, RevitSession.Product(partClassId.PCId_AirTerminal, "AT-1", "ATD 100")));
            Assert.True(Insert(revit, RevitSession.Product(partClassId.PCId_AirTerminal, "AT-2", "ATD 100")));
            Assert.True(Insert(revit, RevitSession.Product(partClassId.PCId_KitchenHood, "KH-1", "ATD 100")));

            Assert.Same(revit.Button, revit.Settings.ActiveSettings);
            // Both air terminals share the first renamed family, and the hood, with another part
            // class, gets a second suffix; the old family keeps its name.
            Assert.Equal(new[] { "ATD 100/Old", "ATD 100_0001/AT-1", "ATD 100_0001/AT-2", "ATD 100_0002/KH-1" },
                revit.All<FamilySymbol>().Select(s => s.Family.Name + "/" + s.Name));
            // Only the first insert is expected to place an instance, at the one queued point.
            FamilyInstance instance = Assert.Single(revit.All<FamilyInstance>());
            Assert.Equal("AT-1", instance.Name);
            Assert.Equal(2, ((LocationPoint)instance.Location).Point.Y);
            Assert.Equal(revit.Level.Id, instance.LevelId);
        }
    }
}
