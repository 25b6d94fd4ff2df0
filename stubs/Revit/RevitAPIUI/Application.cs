// Stand-in for Revit's Autodesk.Revit.UI add-in entry points and application objects: what the host
// hands an external application at startup (UIControlledApplication, which records the ribbon) and
// an external command when it runs (ExternalCommandData).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Succeeded,
        Failed
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    /// <summary>
    /// The application while add-ins start: it keeps the ribbon tabs and panels they create, in
    /// order. The host raises ApplicationClosing with RaiseApplicationClosing.
    /// </summary>
    public class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> tabs = new Dictionary<string, List<RibbonPanel>>();
        private readonly List<string> tabNames = new List<string>();

        public UIControlledApplication(Application application)
        {
            ControlledApplication = new ControlledApplication(application);
        }

        public ControlledApplication ControlledApplication { get; }

        public event EventHandler<ApplicationClosingEventArgs> ApplicationClosing;

        /// <summary>
        /// The names of the tabs created so far.
        /// </summary>
        public IList<string> RibbonTabNames => tabNames.ToList();

        public void CreateRibbonTab(string tabName)
        {
            if (tabs.ContainsKey(tabName))
            {
                throw new Exceptions.ArgumentException($"Tab \"{tabName}\" already exists.");
            }
            tabs.Add(tabName, new List<RibbonPanel>());
            tabNames.Add(tabName);
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            List<RibbonPanel> panels = PanelsOf(tabName);
            if (panels.Any(p => p.Name == panelName))
            {
                throw new Exceptions.ArgumentException($"Panel \"{panelName}\" already exists in tab \"{tabName}\".");
            }
            RibbonPanel panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            return PanelsOf(tabName).ToList();
        }

        /// <summary>
        /// Called by the host when it is about to close.
        /// </summary>
        public void RaiseApplicationClosing()
        {
            ApplicationClosing?.Invoke(this, new ApplicationClosingEventArgs());
        }

        private List<RibbonPanel> PanelsOf(string tabName)
        {
            if (!tabs.TryGetValue(tabName, out List<RibbonPanel> panels))
            {
                throw new Exceptions.ArgumentException($"Tab \"{tabName}\" does not exist.");
            }
            return panels;
        }
    }

    /// <summary>
    /// The running application with the document the user works in.
    /// </summary>
    public class UIApplication
    {
        public UIApplication(Application application)
        {
            Application = application;
        }

        public Application Application { get; }

        /// <summary>
        /// Set by the host to the document it has opened.
        /// </summary>
        public UIDocument ActiveUIDocument { get; set; }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ApplicationClosingEventArgs : EventArgs
    {
    }
}
