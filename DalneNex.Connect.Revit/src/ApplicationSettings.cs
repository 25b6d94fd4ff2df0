/*
 * Builds the Revit-side settings at startup. It registers a MagiCAD API client, starts an update
 * check keyed to the running Revit version and sets the cache folder name. The client is exposed
 * afterwards so callers can choose between the MagiCAD path and the plain Revit path.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using MagiCAD.Plugins.McRevClient;
using DalneNex.Connect.Common;
using System;
using System.Reflection;

namespace DalneNex.Connect.Revit
{
  public class ApplicationSettings : CommonSettings
  {
    /// <summary>
    /// Static, so every instance registers with the same client id.
    /// </summary>
    private static string apiClientId = Guid.NewGuid().ToString();

    public ApplicationSettings(UIControlledApplication application)
    {
      McRevApiClient mcrevApi = new McRevApiClient(apiClientId);
      mcrevApi.Initalize(application);
      PluginUpdater = new UpdateChecker("mcrev", "DalneNex Connect", "DalneNex Connect",
          "CurrentGuidForMcRev" + application.ControlledApplication.VersionNumber);
      PluginUpdater.CheckUpdate();
      PlainRevit = true;
      CacheFolder = string.Format("{0} {1}", "DalneNex Connect Revit", Utils.GetVersionNumber(Assembly.GetExecutingAssembly()));
    }

    public object MagiRevClient => McRevApiClient.ApiAccess;

    public RevitUISettings RevitSettings { get; set; }

    public RevitButton ActiveSettings { get; set; }

    public bool PlainRevit { get; set; }
  }
}
