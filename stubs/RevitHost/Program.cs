// Stand-in for Revit itself, the program that loads add-ins: a short example that does Revit's part
// and no more. It reads an add-in's .addin manifest, loads the add-in and calls its OnStartup,
// raises ApplicationInitialized, prints the ribbon that was built, runs a ribbon button's command (or
// the command class that --run names, from the manifest's application assembly) on a small document
// with a level and a floor plan, raises ApplicationClosing and calls OnShutdown. With --magicad,
// MagiCAD (the MagiCAD stand-in's API side) is installed for the run: its manifest MagiCAD.addin is
// written to the machine's add-ins folder and loaded first, and removed at the end with the folders
// made for it.
//
// Start: RevitHost.exe <add-in manifest> [--magicad] [--run <command class or button name>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;
using Progman.MagiCAD.API;

namespace RevitHost
{
    public static class Program
    {
        private const string VersionNumber = "2019";

        private static readonly Application application = new Application(VersionNumber, LanguageType.English_USA);
        private static readonly UIControlledApplication controlled = new UIControlledApplication(application);
        private static readonly List<IExternalApplication> started = new List<IExternalApplication>();
        // Each ribbon button's command as its name, assembly path and class.
        private static readonly List<string[]> commands = new List<string[]>();
        // The assembly paths of the manifests' applications.
        private static readonly List<string> assemblies = new List<string>();

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: RevitHost.exe <add-in manifest> [--magicad] [--run <command class or button name>]");
                return 2;
            }
            bool magicad = args.Contains("--magicad");
            string wanted = args.SkipWhile(a => a != "--run").Skip(1).FirstOrDefault();
            string magicadManifest = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk", "Revit", "Addins", VersionNumber, "MagiCAD.addin");
            // The folders that the manifest's folder is made with, deepest first.
            List<string> made = new List<string>();
            try
            {
                if (magicad)
                {
                    for (string folder = Path.GetDirectoryName(magicadManifest); !Directory.Exists(folder); folder = Path.GetDirectoryName(folder))
                        made.Add(folder);
                    Directory.CreateDirectory(Path.GetDirectoryName(magicadManifest));
                    new XDocument(new XElement("RevitAddIns", new XElement("AddIn", new XAttribute("Type", "Application"),
                        new XElement("Assembly", typeof(MagiCADApplication).Assembly.Location),
                        new XElement("FullClassName", typeof(MagiCADApplication).FullName)))).Save(magicadManifest);
                    Load(magicadManifest);
                }
                Load(Path.GetFullPath(args[0]));
                controlled.ControlledApplication.RaiseApplicationInitialized();

                Console.WriteLine("Ribbon" + (controlled.RibbonTabNames.Count == 0 ? ": empty" : ""));
                foreach (string tab in controlled.RibbonTabNames)
                {
                    foreach (RibbonPanel panel in controlled.GetRibbonPanels(tab))
                    {
                        Console.WriteLine($"  {tab} / {panel.Name}");
                        panel.GetItems().ToList().ForEach(item => PrintItem(item, "    "));
                    }
                }
                MultiServerService service = ExternalServiceRegistry.GetService(ApiAccessService.ApiServiceId) as MultiServerService;
                Console.WriteLine("MagiCAD API service: " + (service == null ? "none" : string.Join(", ", service.GetRegisteredServerIds()
                    .Select(id => service.GetServer(id).GetName() + (service.GetActiveServerIds().Contains(id) ? " (active)" : "")))));

                string[] command = commands.FirstOrDefault(c => wanted == null || c[0] == wanted || c[2] == wanted)
                    ?? assemblies.Where(a => wanted != null && Assembly.LoadFrom(a).GetType(wanted) != null).Select(a => new[] { wanted, a, wanted }).FirstOrDefault();
                if (command == null)
                {
                    Console.WriteLine("No command " + wanted);
                }
                else
                {
                    RunCommand(command[1], command[2]);
                }

                controlled.RaiseApplicationClosing();
                started.ForEach(addIn => Console.WriteLine($"OnShutdown {addIn.GetType().FullName}: {addIn.OnShutdown(controlled)}"));
                return 0;
            }
            finally
            {
                if (magicad)
                {
                    File.Delete(magicadManifest);
                    foreach (string folder in made.TakeWhile(f => !Directory.EnumerateFileSystemEntries(f).Any()))
                        Directory.Delete(folder);
                }
            }
        }

        /// <summary>
        /// Starts the manifest's applications and keeps their assemblies; an assembly path may be
        /// relative to the manifest's folder.
        /// </summary>
        private static void Load(string manifest)
        {
            Console.WriteLine("Manifest " + manifest);
            foreach (XElement addIn in XDocument.Load(manifest).Root.Elements("AddIn"))
            {
                string assembly = Path.Combine(Path.GetDirectoryName(manifest), (string)addIn.Element("Assembly"));
                string className = (string)addIn.Element("FullClassName");
                assemblies.Add(assembly);
                try
                {
                    IExternalApplication external = (IExternalApplication)Create(assembly, className);
                    started.Add(external);
                    Console.WriteLine($"OnStartup {className}: {external.OnStartup(controlled)}");
                }
                catch (Exception e)
                {
                    Console.WriteLine($"OnStartup {className} failed: {Describe(e)}");
                }
            }
        }

        private static void RunCommand(string assembly, string className)
        {
            Document document = new Document();
            Transaction transaction = new Transaction(document, "Level and plan");
            transaction.Start();
            View plan = new View(document, "Level 1", ViewType.FloorPlan, new Level(document, "Level 1"));
            transaction.Commit();
            controlled.ControlledApplication.RaiseDocumentOpened(document);

            UIDocument uiDocument = new UIDocument(document) { ActiveView = plan };
            Console.WriteLine($"Run {className} in view \"{plan.Name}\"");
            try
            {
                string message = string.Empty;
                Result result = ((IExternalCommand)Create(assembly, className)).Execute(
                    new ExternalCommandData(new UIApplication(application) { ActiveUIDocument = uiDocument }), ref message, new ElementSet());
                Console.WriteLine($"Command {className}: {result} {message}");
            }
            catch (Exception e)
            {
                Console.WriteLine($"Command {className} failed: {Describe(e)}");
            }
        }

        private static object Create(string assembly, string className)
        {
            return Activator.CreateInstance(Assembly.LoadFrom(assembly).GetType(className, true));
        }

        private static void PrintItem(RibbonItem item, string indent)
        {
            Console.WriteLine($"{indent}{item.ItemType} {item.Name} \"{item.ItemText}\" {item.ToolTip}");
            if (item is PushButton button)
            {
                commands.Add(new[] { button.Name, button.AssemblyName, button.ClassName });
                Console.WriteLine($"{indent}  runs {button.ClassName} in {button.AssemblyName}, help {button.GetContextualHelp()?.HelpPath}, images {button.Image != null} {button.LargeImage != null} {button.ToolTipImage != null}");
            }
            ((item as SplitButton)?.GetItems() ?? new RibbonItem[0]).ToList().ForEach(child => PrintItem(child, indent + "  "));
        }

        /// <summary>
        /// Each exception of the chain with the method that threw it.
        /// </summary>
        private static string Describe(Exception e)
        {
            return $"{e.GetType().Name}: {e.Message} (in {e.TargetSite?.DeclaringType}.{e.TargetSite?.Name})" + (e.InnerException == null ? "" : " <- " + Describe(e.InnerException));
        }
    }
}
