using System.Collections.Generic;
using System.Reflection;
using Autodesk.Revit.UI;
using DalneNex.Connect.Common;
using RenriRix;
using RenriRix.Data;
using WpfLocal = System.Windows;
using System;

namespace DalneNex.Connect.Revit.Welvidor
{
    /// <summary>
    /// Class to handle information about functional layout of the plugin
    /// </summary>
    public class AppSettings : ApplicationSettings
    {
        /// <summary>
        /// Constructor of the AppSettings class
        /// This class defines let the plugin know where to work
        /// </summary>
        /// <param name="application">Revit's Controlled Application</param>
        public AppSettings(UIControlledApplication application)
            : base(application)
        {
            // This name is the title of the error dialogs shown by GALSARENApp and Search.
            base.AppName = string.Format("{0} {1}", "DalneNex Connect", Utils.GetVersionNumber(Assembly.GetExecutingAssembly()));

            base.AppType = ApplicationType.Welvidor;
            base.PlainRevit = true;
            // This fixed version string is passed to the MagiNews handler at startup.
            base.MagiCADVersion = "2018 UR-2";

            #region User interface of Revit

            // Initialize new instance of Revit UI object
            var revitUISettings = new RevitUISettings
            {
                TabName = "DalneNex",
                RibbonName = "DalneNex",
                AssemblyName = Assembly.GetExecutingAssembly().Location
            };

            // List of buttons
            var buttons = new List<RevitButton>();

            #region Product selection button

            // ClassName must stay equal to the full name of the Search class, since the button is
            // bound to its command by this string together with AssemblyName.
            var btnSP = new RevitButton
            {
                ButtonName = "GALSARENSearchProducts",
                ButtonText = Resources.GenericSearch,
                ClassName = "DalneNex.Connect.Revit.Welvidor.Search",
                LongDescription = Resources.GenericSearchLongDescription,
                ToolTip = Resources.GenericSearchToolTip,
                ToolTipImage = Properties.Resources.DalneNex,
                Image = Properties.Resources.Search_16x16,
                LargeImage = Properties.Resources.Search_32x32,
                UseMagiCAD = true
            };

            // Carries the same version number that appears in AppName.
            btnSP.ConnSettings = new ConnectionSettings
            {
                PluginVersion = Utils.GetVersionNumber(Assembly.GetExecutingAssembly())
            };

            btnSP.Help = new RevitButtonHelp()
            {
                Type = RevitButtonHelpType.Url,
                Path = ConfigManager.GetUrl("SearchProductsHelp")
            };

            // Add button
            buttons.Add(btnSP);
            #endregion

            // Add buttons to Revit settings
            revitUISettings.Buttons = buttons;

            #endregion

            // GALSARENApp hands these settings to RevitUI to build the DalneNex tab, which holds this
            // single button.
            base.RevitSettings = revitUISettings;
        }
    }
}
