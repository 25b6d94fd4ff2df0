// Stand-in for MagiCAD's Revit business layer (MagiCAD.Plugins.Revit.BL): duct work as MagiCAD sees
// it. DuctSelection lets the user pick ducts, showing the tip in the status bar; what is not a duct
// is left out of the pick, and Esc gives null. SystemTypeConverter classifies a duct system by the
// flow through a terminal's connector: air flowing into a supply terminal is supply, out of a
// return terminal extract, and the other way round their return.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using MagiCAD.Plugins.MagiDefines;

namespace MagiCAD.Plugins.Revit.BL
{
    public class DuctSelection
    {
        private readonly UIDocument uiDocument;

        public DuctSelection(UIDocument uiDocument)
        {
            this.uiDocument = uiDocument;
        }

        public List<Element> SelectDucts(string statusBarTip)
        {
            try
            {
                return uiDocument.Selection.PickElements(statusBarTip)
                    .Where(e => e is MEPCurve && e.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_DuctCurves)
                    .ToList();
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return null;
            }
        }
    }

    public static class SystemTypeConverter
    {
        public static EWA_SystemType ConvertDuctSystemTypeToEWASystemType(DuctSystemType ductSystemType, FlowDirectionType flowDirection)
        {
            switch (ductSystemType)
            {
                case DuctSystemType.SupplyAir:
                    return flowDirection == FlowDirectionType.In ? EWA_SystemType.SUPPLY : EWA_SystemType.SUPPLY_RETURN;
                case DuctSystemType.ReturnAir:
                    return flowDirection == FlowDirectionType.Out ? EWA_SystemType.EXTRACT : EWA_SystemType.EXTRACT_RETURN;
                default:
                    return EWA_SystemType.UNDEFINED;
            }
        }
    }
}
