/*
 * Starts the add-in inside Revit. On startup it picks a UI culture from Revit's version and
 * language, then builds the settings and ribbon inside that culture scope. It keeps the settings
 * in a static property that the Search command reads later, so startup must finish before any
 * command runs.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using DalneNex.Connect.Common;
using DalneNex.Connect.Revit;
using System;

namespace DalneNex.Connect.Revit.Dalnebex
{
    [Transaction(TransactionMode.Manual)]
    public class GALSARENApp : IExternalApplication
    {
        private RevitUI revitUI;
        private string versionNumber;

        /// <summary>
        /// Set only in OnStartup, and stays null if startup throws before the AppSettings
        /// constructor completes.
        /// </summary>
        public static AppSettings AllSettings { get; private set; }

        public Result OnStartup(UIControlledApplication application)
        {
            try
            {
                this.versionNumber = application.ControlledApplication.VersionNumber;
                LanguageType language = application.ControlledApplication.Language;
                // Settings construction and ribbon creation both run while the culture object
                // chosen from the version and language is alive.
                using (new CultureSettings(GALSARENRevitUtils.GetUILanguage(this.versionNumber, language)))
                {
                    application.ApplicationClosing += new EventHandler<ApplicationClosingEventArgs>(this.Application_ApplicationClosing);
                    GALSARENApp.AllSettings = new AppSettings(application);
                    this.revitUI = new RevitUI(GALSARENApp.AllSettings.RevitSettings);
                    this.revitUI.CreateUI(application, GALSARENApp.AllSettings.AppName);
                }
            }
            catch (Exception ex)
            {
                // The settings may not exist yet when the failure came before them; the dialog then
                // takes the add-in's plain name.
                TaskDialog.Show(GALSARENApp.AllSettings?.AppName ?? "Dalnebex DalneNex Connect", ex.Message, TaskDialogCommonButtons.Close, TaskDialogResult.Close);
                // Returning Failed after the dialog tells Revit that startup did not succeed,
                // rather than letting the exception escape.
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application) => Result.Succeeded;

        private void Application_ApplicationClosing(object sender, ApplicationClosingEventArgs e)
        {
        }
    }
}
