// The two add-ins' settings as Revit's ribbon and their Search command read them: the button each
// add-in builds, found by the command's class name, and what the command's Initialize makes of it in
// plain Revit and under MagiCAD. The ribbon's images become WPF images, which are not made here.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;
using DalneNex.Connect.Common;
using DalneNex.Connect.Revit;
using MagiCAD.Plugins.McRevClient;
using Progman.MagiCAD.API;
using Progman.MagiCAD.API.V1;
using Xunit;
using Dalnebex = DalneNex.Connect.Revit.Dalnebex;
using Welvidor = DalneNex.Connect.Revit.Welvidor;

namespace DalneNex.Tests.AddIns
{
    // The add-ins share the MagiCAD API's service and access and the update check with the Revit tests.
    [Collection("Revit")]
    public class AddInSettingsTests
    {
        private readonly Application application = new Application("2019", LanguageType.English_USA);

        [Fact]
        public void DalnebexButtonOpensTheDalnebexPageFromPlainRevit()
        {
            McRevApiClient.ApiAccess = null;
            Dalnebex.AppSettings settings = new Dalnebex.AppSettings(new UIControlledApplication(application));

            RevitButton button = CheckAddIn(settings, typeof(Dalnebex.Search), "Dalnebex DalneNex Connect", "/help/dalnebex");
            Assert.Equal(CommonSettings.ApplicationType.Plugin, settings.AppType);
            Assert.Equal(("DalneNex", "Dalnebex", "GALSARENDalnebexSearchProducts", "Select product"),
                (settings.RevitSettings.TabName, settings.RevitSettings.RibbonName, button.ButtonName, button.ButtonText));

            Assert.True(Initialize(settings, typeof(Dalnebex.Search)));
            ConnectionSettings connection = button.ConnSettings;
            Assert.Equal(("revit", "CRV171", "revit_2019", "en-US", "DalnebexMCST"),
                (connection.Application, connection.AppVersion, connection.Platform, connection.Language, connection.LandingPageKey));
        }

        [Fact]
        public void WelvidorButtonTakesMagiCADsSettingsWhenMagiCADGrantsItsApi()
        {
            UIControlledApplication controlled = new UIControlledApplication(application);
            new MagiCADApplication().OnStartup(controlled);
            ApiInfo info = ((ApiAccessService)ExternalServiceRegistry.GetService(ApiAccessService.ApiServiceId)).Access.Info;
            info.MagiCADVersion = "181";
            info.UiLanguage = "fi-FI";
            Welvidor.AppSettings settings = new Welvidor.AppSettings(controlled);
            controlled.ControlledApplication.RaiseApplicationInitialized();

            RevitButton button = CheckAddIn(settings, typeof(Welvidor.Search), "DalneNex Connect", "/help/search-products");
            Assert.Equal((CommonSettings.ApplicationType.Welvidor, "2018 UR-2"), (settings.AppType, settings.MagiCADVersion));
            Assert.Equal(("DalneNex", "DalneNex", "GALSARENSearchProducts", Resources.GenericSearch),
                (settings.RevitSettings.TabName, settings.RevitSettings.RibbonName, button.ButtonName, button.ButtonText));
            Assert.False(string.IsNullOrEmpty(button.ButtonText + button.ToolTip + button.LongDescription));

            Assert.True(Initialize(settings, typeof(Welvidor.Search)));
            ConnectionSettings connection = button.ConnSettings;
            Assert.Equal(("magicad", "MRV181", "fi-FI"), (connection.Application, connection.AppVersion, connection.Language));
        }

        [Fact]
        public void AStartThatFailsBeforeTheSettingsExistShowsItsErrorAndFails()
        {
            Assert.Equal(Result.Failed, new Dalnebex.GALSARENApp().OnStartup(null));
            Assert.Equal(Result.Failed, new Welvidor.GALSARENApp().OnStartup(null));
        }

        /// <summary>
        /// Revit loads the application from the manifest beside the assembly; the button runs the
        /// command and shows the help page of RenriRix's settings.
        /// </summary>
        private static RevitButton CheckAddIn(ApplicationSettings settings, Type search, string name, string help)
        {
            string assembly = search.Assembly.Location;
            Assert.Equal(search.Namespace + ".GALSARENApp",
                (string)Assert.Single(XDocument.Load(Path.ChangeExtension(assembly, ".addin")).Root.Elements("AddIn")).Element("FullClassName"));

            RevitButton button = Assert.Single(settings.RevitSettings.Buttons);
            Assert.Matches(@"^\d+\.\d+\.\d+$", button.ConnSettings.PluginVersion);
            Assert.Equal(name + " " + button.ConnSettings.PluginVersion, settings.AppName);
            Assert.Equal((assembly, search.FullName), (settings.RevitSettings.AssemblyName, button.ClassName));
            Assert.Equal(RevitButtonHelpType.Url, button.Help.Type);
            Assert.StartsWith("http://127.0.0.1:", button.Help.Path);
            Assert.EndsWith(help, button.Help.Path);
            Assert.All(new object[] { button.Image, button.LargeImage, button.ToolTipImage }, Assert.NotNull);
            Assert.True(button.UseMagiCAD);
            return button;
        }

        /// <summary>
        /// The command picks its button by its own class name, then initializes on the open document.
        /// </summary>
        private bool Initialize(ApplicationSettings settings, Type search)
        {
            ProductSelection selection = new ProductSelection(settings, search.ToString());
            Assert.Same(settings.RevitSettings.Buttons[0], settings.ActiveSettings);
            UIApplication ui = new UIApplication(application) { ActiveUIDocument = new UIDocument(new Document()) };
            return selection.Initialize(new ExternalCommandData(ui));
        }
    }
}
