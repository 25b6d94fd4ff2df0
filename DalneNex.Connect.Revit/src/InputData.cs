/*
 * Reads supply and extract air figures from ducts the user picks in Revit and turns them into a
 * JSON fragment. GetAirFlowsAndPressuresFromDucts repeats the duct prompt and feeds each selection
 * to GetDataFromRevitObjects. That method records entries from qualifying terminal connectors in
 * an AirSides collector. The supply and extract totals are then rounded and serialized.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using MagiCAD.Plugins.MagiDefines;
using MagiCAD.Plugins.Models;
using MagiCAD.Plugins.Revit.BL;
using DalneNex.Connect.Common;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DalneNex.Connect.Revit
{
  public class InputData
  {
    private UIDocument uiDoc;

    public InputData(UIDocument uiDoc)
    {
      this.uiDoc = uiDoc;
    }

    /// <summary>
    /// This method gets data depending on selected object in Revit
    /// </summary>
    /// <param name="json">Air flow and pressure drop as JSON string.</param>
    public bool GetAirFlowsAndPressuresFromDucts(string caption, string statusBarTip, out string json)
    {
      json = string.Empty;
      AirSides airSides = new AirSides();
      // Systems gathered in earlier rounds stay in airSides, so a supply duct picked in one round
      // and an extract duct picked in the next together end the loop. Selecting nothing ends it
      // too.
      while (!airSides.SupplyAirSide.SystemFound(EWA_SystemType.SUPPLY) ||
        !airSides.SupplyAirSide.SystemFound(EWA_SystemType.SUPPLY_RETURN) ||
        !airSides.ExtractAirSide.SystemFound(EWA_SystemType.EXTRACT) ||
        !airSides.ExtractAirSide.SystemFound(EWA_SystemType.EXTRACT_RETURN))
      {
        List<Element> ductElements = new DuctSelection(uiDoc).SelectDucts(statusBarTip);
        // Nothing selected: both sides are emptied so no partial figures from earlier rounds reach
        // the JSON.
        if (ductElements == null || ductElements.Count <= 0)
        {
          airSides.SupplyAirSide.ClearSystems();
          airSides.ExtractAirSide.ClearSystems();
          break;
        }

        GetDataFromRevitObjects(ductElements, ref airSides);
        // Only the plain SUPPLY and EXTRACT types end the loop here; the return types are not
        // required.
        if (airSides.SupplyAirSide.SystemFound(EWA_SystemType.SUPPLY) &&
          airSides.ExtractAirSide.SystemFound(EWA_SystemType.EXTRACT))
        {
          break;
        }

        Utils.ShowInfoMessage(caption, "Please select at least one supply and one extract duct or skip this step with Esc key");
      }

      if (airSides != null)
      {
        DuctValues values = new DuctValues();
        // Math.Round rounds halves to even, so a total of 152.5 gives "152" and 0.4 gives "0".
        values.SupplyAirflow = System.Convert.ToInt32(System.Math.Round(airSides.SupplyAirSide.SumAirFlowValues())).ToString();
        values.SupplyPressureDrop = System.Convert.ToInt32(System.Math.Round(airSides.SupplyAirSide.SumPressureDropValues())).ToString();
        values.ExtractAirflow = System.Convert.ToInt32(System.Math.Round(airSides.ExtractAirSide.SumAirFlowValues())).ToString();
        values.ExtractPressureDrop = System.Convert.ToInt32(System.Math.Round(airSides.ExtractAirSide.SumPressureDropValues())).ToString();
        // Zero totals become empty strings, so the JSON carries blank fields instead of zeros.
        if (values.SupplyAirflow == "0")
        {
          values.SupplyAirflow = string.Empty;
        }

        if (values.SupplyPressureDrop == "0")
        {
          values.SupplyPressureDrop = string.Empty;
        }

        if (values.ExtractAirflow == "0")
        {
          values.ExtractAirflow = string.Empty;
        }

        if (values.ExtractPressureDrop == "0")
        {
          values.ExtractPressureDrop = string.Empty;
        }

        // Wraps the values in a single "fan" property, giving JSON of the form {"fan":{...}}.
        var data = new { fan = values };
        json = JsonConvert.SerializeObject(data);
      }

      return true;
    }

    /// <summary>
    /// For each selected duct, finds its mechanical system and the first duct terminal in it. It
    /// then adds one entry for each End, Curve or Physical connector of that terminal that sits on
    /// the same system. Length and height come from the selected duct, not the terminal, and the
    /// system's UniqueId is the key.
    /// </summary>
    private void GetDataFromRevitObjects(List<Element> ductElements, ref AirSides airSides)
    {
      foreach (Element ductElement in ductElements)
      {
        // Each selected element must be an MEPCurve; the cast throws otherwise.
        MEPCurve ductCurve = (MEPCurve)ductElement;
        MechanicalSystem ductSystem = null;
        ductSystem = ductCurve.MEPSystem as MechanicalSystem;
        if (ductSystem != null)
        {
          foreach (Element ductSystemElement in ductSystem.Elements)
          {
            if (ductSystemElement.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctTerminal)
            {
              FamilyInstance famInstance = (FamilyInstance)ductSystemElement;
              foreach (Connector connector in famInstance.MEPModel.ConnectorManager.Connectors)
              {
                // Connector systems are compared by integer id, so only connectors on the duct's
                // own system count.
                if (connector.MEPSystem != null && connector.MEPSystem.Id.IntegerValue == ductSystem.Id.IntegerValue)
                {
                  if (connector.ConnectorType == ConnectorType.End ||
                    connector.ConnectorType == ConnectorType.Curve ||
                    connector.ConnectorType == ConnectorType.Physical)
                  {
                    Progman.RevitCommonUtils.CElementParameters cparam = new Progman.RevitCommonUtils.CElementParameters(ductElement);
                    // Get length from the duct
                    double lengthMeters = 0;
                    cparam.tryGetValue(BuiltInParameter.RBS_CURVE_LENGTH_PARAM, ref lengthMeters, DisplayUnitType.DUT_METERS);

                    // Get height from the duct
                    double height = 0;
                    cparam.tryGetValue(Progman.RevitCommonUtils.CSharedParamId.MEP_DUCT_HEIGHT, ref height, DisplayUnitType.DUT_MILLIMETERS);

                    EWA_SystemType ewaSystemType = SystemTypeConverter.ConvertDuctSystemTypeToEWASystemType(connector.DuctSystemType, connector.AssignedFlowDirection);
                    string ductUniqueId = ductSystem.UniqueId.ToString();
                    airSides.AddSystem(ductUniqueId, ewaSystemType, lengthMeters, height);
                  }
                }
              }

              // Leaves after the first duct terminal of the system, so later terminals are never
              // read.
              break;
            }
          }
        }
      }
    }
  }
}
