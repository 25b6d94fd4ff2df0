/*
 * Builds the fake Revit environment the Revit tests run in, plus helpers to fill it. The
 * constructor starts Revit 2021 in US English and, when asked, runs MagiCAD's startup and fetches
 * its API service. It then creates the add-in settings with the command's button and opens a
 * document with one level and a floor plan of it as the active view. Change runs document edits
 * inside a committed transaction. Duct, DuctSystem and Product build the systems, ducts and
 * selection-tool products the tests insert or pick.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using DalneNex.Connect.Common;
using DalneNex.Connect.Revit;
using MagiCAD.Plugins.MagiDefines;
using MagiCAD.Plugins.McRevClient;
using MagiQpd;
using MagiQpdSrv;
using Progman.MagiCAD.API;
using Qbase;
using RenriRix.Data;
using Xunit;

namespace DalneNex.Tests.Revit
{
    /// <summary>
    /// The Revit tests share static state (services, the granted API, the updater, the registry,
    /// MagiNews), so they run alone, after the tests that run in parallel.
    /// </summary>
    [CollectionDefinition("Revit", DisableParallelization = true)]
    public class RevitCollection
    {
    }

    /// <summary>
    /// Revit as the add-ins meet it: started with or without MagiCAD, the add-in's settings made
    /// with one command button, and a project open in the floor plan of its level.
    /// </summary>
    internal class RevitSession
    {
        /// <summary>
        /// The class name of the command button every session creates; a ProductSelection given
        /// this name picks that button.
        /// </summary>
        public const string ClassName = "Tests.Search";

        public RevitSession(bool magiCAD = false)
        {
            Application = new Application("2021", LanguageType.English_USA);
            UIControlledApplication startup = new UIControlledApplication(Application);
            // The API access is static and outlives a test, so it is cleared before MagiCAD may
            // set it up again.
            McRevApiClient.ApiAccess = null;
            if (magiCAD)
            {
                new MagiCADApplication().OnStartup(startup);
                // Stays null when MagiCAD isn't started.
                MagiCAD = (ApiAccessService)ExternalServiceRegistry.GetService(ApiAccessService.ApiServiceId);
            }
            Settings = new ApplicationSettings(startup) { AppName = "Tests", RevitSettings = new RevitUISettings() };
            // The command's button is added before any test adds others, so it is first in the
            // button list.
            Button = AddButton(ClassName, true);
            if (magiCAD)
            {
                // Application-initialized is raised only after the settings and the command's
                // button exist.
                startup.ControlledApplication.RaiseApplicationInitialized();
            }
            Document = new Document();
            // Levels and views are elements, so they are made inside a transaction like any other
            // change.
            Level = Change(() => new Level(Document, "Level 1"));
            UIDocument = new UIDocument(Document) { ActiveView = Change(() => new View(Document, "Plan", ViewType.FloorPlan, Level)) };
        }

        public Application Application { get; }

        public ApiAccessService MagiCAD { get; }

        public ApplicationSettings Settings { get; }

        public RevitButton Button { get; }

        public Document Document { get; }

        public Level Level { get; }

        public UIDocument UIDocument { get; }

        /// <summary>
        /// Each call wraps a new UI application whose active document is this session's.
        /// </summary>
        public ExternalCommandData CommandData() => new ExternalCommandData(new UIApplication(Application) { ActiveUIDocument = UIDocument });

        /// <summary>
        /// Each given part class becomes a product property with an undefined system type; with no
        /// classes given, the button lists no part classes. The button is appended to the settings'
        /// buttons and returned.
        /// </summary>
        public RevitButton AddButton(string className, bool useMagiCAD, params partClassId[] partClasses)
        {
            RevitButton button = new RevitButton { ButtonName = className, ClassName = className, UseMagiCAD = useMagiCAD };
            button.PartProperties.AddRange(partClasses.Select(c => new ProductProperties(c, EWA_SystemType.UNDEFINED)));
            Settings.RevitSettings.Buttons.Add(button);
            return button;
        }

        /// <summary>
        /// Starts, runs and commits one transaction named Test, then returns the change's result
        /// after the commit.
        /// </summary>
        public T Change<T>(Func<T> change)
        {
            Transaction transaction = new Transaction(Document, "Test");
            transaction.Start();
            T result = change();
            transaction.Commit();
            return result;
        }

        /// <summary>
        /// Gathers every element of type T in the document through a class filter.
        /// </summary>
        public T[] All<T>() where T : Element => new FilteredElementCollector(Document).OfClass(typeof(T)).Cast<T>().ToArray();

        /// <summary>
        /// The system is named after the enum value, such as SupplyAir, and the tests compare
        /// connector system names against that.
        /// </summary>
        public MechanicalSystem DuctSystem(DuctSystemType type) => Change(() => new MechanicalSystem(Document, type.ToString()));

        /// <summary>
        /// A duct in a new system of the type, and a duct terminal with one connector in it.
        /// </summary>
        public MEPCurve Duct(DuctSystemType type, FlowDirectionType terminalFlow, double lengthMeters, double heightMm)
        {
            // The system is created in its own transaction before the duct and terminal are made
            // in a second one.
            MechanicalSystem system = DuctSystem(type);
            return Change(() =>
            {
                Family family = new Family(Document, "Terminal " + system.Name, BuiltInCategory.OST_DuctTerminal);
                family.Connectors.Add(new Connector(ConnectorType.End, Domain.DomainHvac, type, terminalFlow));
                FamilyInstance terminal = Document.Create.NewFamilyInstance(new XYZ(0, 0, 0), new FamilySymbol(family, "Type"), Level, StructuralType.NonStructural);
                MEPCurve duct = new MEPCurve(Document, "Duct " + system.Name);
                // Length and height are stored in internal feet, converted from metres and
                // millimetres; 12.4 m becomes about 40.68 feet.
                duct.AddParameter(BuiltInParameter.RBS_CURVE_LENGTH_PARAM, StorageType.Double).Set(UnitUtils.ConvertToInternalUnits(lengthMeters, DisplayUnitType.DUT_METERS));
                duct.AddParameter("MC Height", StorageType.Double).Set(UnitUtils.ConvertToInternalUnits(heightMm, DisplayUnitType.DUT_MILLIMETERS));
                duct.ConnectorManager.Add(new Connector(ConnectorType.End, Domain.DomainHvac, type, terminalFlow));
                ConnectorSet connectors = new ConnectorSet();
                // The duct's single connector and the terminal's single connector are put in one
                // set and added to the system together.
                connectors.Insert(duct.ConnectorManager.Connectors.Cast<Connector>().Single());
                connectors.Insert(terminal.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Single());
                system.Add(connectors);
                return duct;
            });
        }

        /// <summary>
        /// A product as the selection tool hands it over; its QPD stream holds its record and its
        /// sizes', each with the given number of ports.
        /// </summary>
        public static SelectionToolProductData Product(partClassId partClass, string id, string code, int ports = 1, params string[] sizes)
        {
            CQbaseFile qpd = new CQbaseFile();
            // One record is made for the product ID, then one for each size ID.
            foreach (string record in new[] { id }.Concat(sizes))
            {
                qpd.createRec(QpdSrv.pcIdToQpdClassId(partClass), record);
                // Size records point back to the product through ParentProductID; the product's
                // own record doesn't.
                if (record != id)
                {
                    qpd.setStr(aid.ParentProductID, id);
                }
                // Each record gets ports numbered from 1 up to ports, all 160 in diameter; with
                // ports at 2 they are numbered 1 and 2.
                qpd.setStructArray(aid.ConnectionPortSizes, Enumerable.Range(1, ports).Select(n => new CConnectionPortSizes { connectionNumber = (short)n, diameter = 160 }).ToArray());
                qpd.saveRec();
            }
            // The stream starts null and is passed by ref for writeStreamBuffer to fill.
            MemoryStream stream = null;
            qpd.writeStreamBuffer(ref stream);
            // Every product gets device type Device and class name dType; callers override fields
            // where they need to.
            return new SelectionToolProductData { QpdStream = stream, ProductID = id, Code = code, PartClassID = (int)partClass, DeviceType = "Device", ClassName = "dType" };
        }
    }
}
