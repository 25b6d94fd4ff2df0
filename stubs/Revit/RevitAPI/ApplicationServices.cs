// Stand-in for Revit's Autodesk.Revit.ApplicationServices: the running host's version, language and
// the application events add-ins subscribe to.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public enum LanguageType
    {
        English_USA,
        German,
        Spanish,
        French,
        Italian,
        Dutch,
        Chinese_Simplified,
        Chinese_Traditional,
        Japanese,
        Korean,
        Russian,
        Czech,
        Polish,
        Hungarian,
        Portuguese_Brazilian
    }

    /// <summary>
    /// The host application: its version (e.g. "2021") and its UI language.
    /// </summary>
    public class Application
    {
        public Application(string versionNumber, LanguageType language)
        {
            VersionNumber = versionNumber;
            Language = language;
        }

        public string VersionNumber { get; }

        public LanguageType Language { get; }
    }

    /// <summary>
    /// The application as add-ins see it while starting up. The host raises its events with the
    /// Raise methods.
    /// </summary>
    public class ControlledApplication
    {
        private readonly Application application;

        public ControlledApplication(Application application)
        {
            this.application = application;
        }

        public string VersionNumber => application.VersionNumber;

        public LanguageType Language => application.Language;

        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

        /// <summary>
        /// Called by the host once every add-in has started.
        /// </summary>
        public void RaiseApplicationInitialized()
        {
            ApplicationInitialized?.Invoke(this, new ApplicationInitializedEventArgs());
        }

        /// <summary>
        /// Called by the host after it has opened a document.
        /// </summary>
        public void RaiseDocumentOpened(Document document)
        {
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs());
        }
    }

    public class ApplicationInitializedEventArgs : EventArgs
    {
    }

    public class DocumentOpenedEventArgs : EventArgs
    {
    }
}
