using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using DalneNex.Connect.Common;
using DalneNex.Connect.Revit;
using System.Windows.Controls;

namespace DalneNex.Connect.Revit.Welvidor
{
    /// <summary>
    /// Defines the main startup functions of the ManCloud Plugin in Revit. 
    /// Implements Revit Filer User Interface and common behavior.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class GALSARENApp : IExternalApplication
    {
        /// <summary>
        /// User Interface handling class
        /// </summary>
        private RevitUI revitUI;

        /// <summary>
        /// Revit version number
        /// </summary>
        private string versionNumber;

        /// <summary>
        /// MagiNews handler object
        /// </summary>
        private MagiNewsHandler maginews;

        /// <summary>
        /// Method to add user controls to MagiCAD User Interface
        /// </summary>
        /// <param name="application">User interface controlled application called by Revit</param>
        /// <returns>Status of the application</returns>
        public Result OnStartup(UIControlledApplication application)
        {
            // AllSettings is static so commands such as Search can read it. It is assigned here,
            // before the ribbon button that starts those commands exists.
            try
            {
                // The host version chooses the UI language below and is also passed to the
                // MagiNews handler.
                versionNumber = application.ControlledApplication.VersionNumber;
                LanguageType language = application.ControlledApplication.Language;
                // Settings, MagiNews and ribbon setup run inside this block, so localized
                // resources such as the button texts are read in the culture chosen for the host's
                // version and language.
                using (new CultureSettings(GALSARENRevitUtils.GetUILanguage(versionNumber, language)))
                {
                    // Register Application closing event when Revit closes
                    application.ApplicationClosing += Application_ApplicationClosing;

                    // Get DalneNex Connect settings
                    AllSettings = new AppSettings(application);

                    // Initialize MagiNews handler object
                    maginews = new MagiNewsHandler(versionNumber, AllSettings.MagiCADVersion);

                    // Launch MagiNews
                    maginews.LaunchMagiNews();

                    // Initialize User Interface Handler
                    revitUI = new RevitUI(AllSettings.RevitSettings);

                    // Creates the ribbon UI
                    revitUI.CreateUI(application, AllSettings.AppName);
                }
            }
            catch (Exception Ex)
            {
                TaskDialog.Show(AllSettings?.AppName ?? "DalneNex Connect", Ex.Message, TaskDialogCommonButtons.Close, TaskDialogResult.Close);

                // Error layer of external application
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Method to finalize the execution of the plugin
        /// </summary>
        /// <param name="application">User interface controlled application called by Revit</param>
        /// <returns>Status of the application</returns>
        public Result OnShutdown(UIControlledApplication application)
        {
            // MagiNews is closed from the ApplicationClosing handler registered at startup, so
            // nothing is left to release here.
            return Result.Succeeded;
        }

        /// <summary>
        /// Gets settings for DalneNex Connect application 
        /// </summary>
        public static AppSettings AllSettings { get; private set; }

        /// <summary>
        /// Events handling Revit application closing to close MagiNews
        /// </summary>
        /// <param name="sender">GALSARENApp class</param>
        /// <param name="e">ApplicationClosingEventArgs passed from event</param>
        private void Application_ApplicationClosing(object sender, ApplicationClosingEventArgs e)
        {
            // Close MagiNews when Revit application closes
            maginews?.CloseMagiNews();
        }
    }
}
