// Stand-in for MagiCAD's Revit helper library (Progman.RevitCommonUtils): reads and writes the
// parameters of one element, picked by Revit's built-in id, by MagiCAD's shared parameter id or by
// name, converting between the given display unit and the unit the element keeps. Each call says
// whether the element has the parameter with a value of that kind.
using Autodesk.Revit.DB;

namespace Progman.RevitCommonUtils
{
    public class CElementParameters
    {
        private readonly Element element;

        public CElementParameters(Element element)
        {
            this.element = element;
        }

        public bool tryGetValue(BuiltInParameter parameterId, ref double value, DisplayUnitType unit)
        {
            return tryGetValue(element.get_Parameter(parameterId), ref value, unit);
        }

        public bool tryGetValue(CParamId parameterId, ref double value, DisplayUnitType unit)
        {
            return tryGetValue(element.LookupParameter(parameterId.Name), ref value, unit);
        }

        public bool tryGetValue(CParamId parameterId, ref int value)
        {
            Parameter parameter = element.LookupParameter(parameterId.Name);
            if (parameter == null || !parameter.HasValue || parameter.StorageType != StorageType.Integer)
            {
                return false;
            }

            value = parameter.AsInteger();
            return true;
        }

        public bool setValue(BuiltInParameter parameterId, double value, DisplayUnitType unit)
        {
            return setValue(element.get_Parameter(parameterId), value, unit);
        }

        public bool setValue(string parameterName, double value, DisplayUnitType unit)
        {
            return setValue(element.LookupParameter(parameterName), value, unit);
        }

        private static bool tryGetValue(Parameter parameter, ref double value, DisplayUnitType unit)
        {
            if (parameter == null || !parameter.HasValue || parameter.StorageType != StorageType.Double)
            {
                return false;
            }

            value = UnitUtils.ConvertFromInternalUnits(parameter.AsDouble(), unit);
            return true;
        }

        private static bool setValue(Parameter parameter, double value, DisplayUnitType unit)
        {
            return parameter != null && parameter.Set(UnitUtils.ConvertToInternalUnits(value, unit));
        }
    }
}
