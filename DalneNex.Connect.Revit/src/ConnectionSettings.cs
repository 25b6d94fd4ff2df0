/*
 * Holds the connection parameters sent with product requests and fills them from whichever host is
 * present. UpdateSettings chooses the path. With a MagiCAD API object, it copies the version,
 * language, market area and active unit choices from it. Without one, it maps the Revit version to
 * an AppVersion code through versionInfo and sets the Revit platform, language and landing page.
 * Both paths change the passed instance and return it.
 */
using Autodesk.Revit.ApplicationServices;
using DalneNex.Connect.Common;
using RenriRix.Data;
using Progman.MagiCAD.API.V1;
using System.Collections.Generic;
using System.Linq;

namespace DalneNex.Connect.Revit
{
  public class ConnectionSettings : RenriRix.Data.DalneNexConnectionInfo
  {
    /// <summary>
    /// Maps a Revit version number string to the AppVersion code used in plain Revit mode.
    /// </summary>
    private Dictionary<string, string> versionInfo;

    /// <summary>
    /// Defaults are the MagiCAD application, with pascal, litre-per-second and metre-per-second
    /// units for both duct and pipe figures, and no radiator units or manufacturer filter.
    /// </summary>
    public ConnectionSettings()
    {
      Application = "magicad";
      AppVersion = "MRV171";
      PluginVersion = string.Empty;
      Language = "en-GB";
      MarketArea = string.Empty;
      CreateFamilyDatabase = true;
      CreateSizeDatabase = false;
      VentilationUnits = new PresentationUnits { DpUnit = MagiQpdSrv.unitId.UID_PRESSURE_PA_32700, qvUnit = MagiQpdSrv.unitId.UID_FLOW_L_S_10700, VeUnit = MagiQpdSrv.unitId.UID_VELOCITY_M_S_40700 };
      PipingUnits = new PresentationUnits { DpUnit = MagiQpdSrv.unitId.UID_PRESSURE_PA_32700, qvUnit = MagiQpdSrv.unitId.UID_FLOW_L_S_10700, VeUnit = MagiQpdSrv.unitId.UID_VELOCITY_M_S_40700 };
      RadiatorUnits = null;
      ManufacturerFilter = null;
      versionInfo = new Dictionary<string, string>
      {
          { "default", "CRV162"},
          { "2016", "CRV162"},
          { "2017", "CRV171"},
          { "2018", "CRV171"},
          { "2019", "CRV171"}
      };
    }

    /// <summary>
    /// The returned reference is the same object that was passed in, so callers may ignore the
    /// return value.
    /// </summary>
    public static ConnectionSettings UpdateSettings(object magiRevClient, ConnectionSettings connSettings, Application app, CommonSettings.ApplicationType appType)
    {
      if (magiRevClient != null)
      {
        connSettings = McRevSettings(magiRevClient, connSettings);
      }
      else
      {
        connSettings = PlainRevitSettings(connSettings, app, appType);
      }

      return connSettings;
    }

    private static ConnectionSettings McRevSettings(object magiRevClient, ConnectionSettings connSettings)
    {
      // If the object is not an IApiAccess, the settings come back unchanged.
      IApiAccess apiAccess = magiRevClient as IApiAccess;
      if (apiAccess != null)
      {
        connSettings.Application = "magicad";
        connSettings.AppVersion = "MRV" + apiAccess.Info.MagiCADVersion;
        connSettings.Language = apiAccess.Info.UiLanguage;
        connSettings.MarketArea = apiAccess.Info.MarketArea;

        // Each unit value is cast straight to MagiQpdSrv.unitId, so the two enumerations are
        // matched by numeric value.
        Progman.MagiCAD.API.V1.FlowUnits ventUnits = apiAccess.Info.ActiveUnits().DuctingUnits;
        connSettings.VentilationUnits = new PresentationUnits { DpUnit = (MagiQpdSrv.unitId)ventUnits.DpUnit, qvUnit = (MagiQpdSrv.unitId)ventUnits.QvUnit, VeUnit = (MagiQpdSrv.unitId)ventUnits.VeUnit };

        Progman.MagiCAD.API.V1.FlowUnits pipeUnits = apiAccess.Info.ActiveUnits().PipingUnits;
        connSettings.PipingUnits = new PresentationUnits { DpUnit = (MagiQpdSrv.unitId)pipeUnits.DpUnit, qvUnit = (MagiQpdSrv.unitId)pipeUnits.QvUnit, VeUnit = (MagiQpdSrv.unitId)pipeUnits.VeUnit };

        Progman.MagiCAD.API.V1.RadiatorUnits radiatorUnits = apiAccess.Info.ActiveUnits().RadiatorUnits;
        connSettings.RadiatorUnits = new RadiatorPresentationUnits
        {
          MassUnit = (MagiQpdSrv.unitId)radiatorUnits.MassUnit,
          PowerUnit = (MagiQpdSrv.unitId)radiatorUnits.PowerUnit,
          TempUnit = (MagiQpdSrv.unitId)radiatorUnits.TempUnit,
          VolUnit = (MagiQpdSrv.unitId)radiatorUnits.VolUnit
        };
      }

      return connSettings;
    }

    private static ConnectionSettings PlainRevitSettings(ConnectionSettings connSettings, Application app, CommonSettings.ApplicationType appType)
    {
      string version = app.VersionNumber;
      connSettings.Application = "revit";
      // For example, version "2018" gives "CRV171" and platform "revit_2018". A version missing
      // from the map falls back to the first entry the dictionary enumerates.
      connSettings.AppVersion = connSettings.versionInfo.ContainsKey(version) ?
          connSettings.versionInfo[version] : connSettings.versionInfo.FirstOrDefault().Value;

      connSettings.Platform = "revit_" + version;
      connSettings.Language = GALSARENRevitUtils.GetRevitUILang(app.Language);

      // Only the Hood application type sets a landing page; other types keep whatever
      // LandingPageKey already holds.
      if (appType == CommonSettings.ApplicationType.Hood)
      {
        connSettings.LandingPageKey = "PlainRevitLandingPage";
      }

      return connSettings;
    }
  }
}
