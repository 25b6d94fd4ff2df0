/*
 * Builds the ribbon configuration for the add-in. The constructor sets the display name and
 * application type, then fills a RevitUISettings with one tab, one panel and a single button, and
 * stores it in RevitSettings, which GALSARENApp passes on to RevitUI.
 */
using Autodesk.Revit.UI;
using DalneNex.Connect.Common;
using DalneNex.Connect.Revit;
using DalneNex.Connect.Revit.Dalnebex.Properties;
using RenriRix;
using RenriRix.Data;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace DalneNex.Connect.Revit.Dalnebex
{
    /// <summary>
    /// Settings for the single "Select product" button under the "DalneNex" tab and "Dalnebex"
    /// panel.
    /// </summary>
    public class AppSettings : ApplicationSettings
    {
        public AppSettings(UIControlledApplication application) : base(application)
        {
            // The name is the quoted product text, a space, then the executing assembly's version.
            // If that version were 2.1.0, AppName would read "Dalnebex DalneNex Connect 2.1.0".
            // The button's PluginVersion below reads the same version.
            AppName = $"{"Dalnebex DalneNex Connect"} {Utils.GetVersionNumber(Assembly.GetExecutingAssembly())}";
            AppType = CommonSettings.ApplicationType.Plugin;
            PlainRevit = true;

            // AssemblyName is the file path of this add-in's own DLL, the assembly that holds the
            // class the button names.
            RevitUISettings revitUISettings = new RevitUISettings()
            {
                TabName = "DalneNex",
                RibbonName = "Dalnebex",
                AssemblyName = Assembly.GetExecutingAssembly().Location,

            };
            revitUISettings.Buttons = new List<RevitButton>()
            {
                new RevitButton() 
                {
                    // The ClassName below is the full name of the Search command type, the same
                    // string Search computes in its constructor, so the button and that command
                    // refer to one class.
                    ButtonName  = "GALSARENDalnebexSearchProducts",  
                    ButtonText = "Select product",
                    ClassName = "DalneNex.Connect.Revit.Dalnebex.Search",
                    LongDescription = string.Empty,
                    ToolTip = "Search products with Dalnebex DalneNex Selection Tool and insert selected product to project.",
                    ToolTipImage = Properties.Resources.Dalnebex,
                    Image = Properties.Resources.Dalnebex_16x16, 
                    LargeImage = Properties.Resources.Dalnebex_32x32,
                    UseMagiCAD = true,
                    ConnSettings = new ConnectionSettings()
                    {
                        PluginVersion = Utils.GetVersionNumber(Assembly.GetExecutingAssembly()),
                        LandingPageKey =  "DalnebexMCST",
                    },
                    Help = new RevitButtonHelp()
                    {
                        Type = RevitButtonHelpType.Url,
                        Path = ConfigManager.GetUrl("DalnebexMCSTHelp"),
                    },
                },
            };
            RevitSettings = revitUISettings;
        }
    }
}
