// Stand-in for Revit's Autodesk.Revit.DB enumerations that add-ins switch on or pass, and UnitUtils,
// which converts between display units and the units values are kept in.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Negative, so that a category's id never meets an element's id.
    /// </summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_DuctCurves = -2,
        OST_DuctTerminal = -3,
        OST_MechanicalEquipment = -4
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        RBS_CURVE_LENGTH_PARAM = -2,
        INSTANCE_FREE_HOST_OFFSET_PARAM = -3
    }

    public enum StorageType
    {
        Integer,
        Double
    }

    public enum ViewType
    {
        FloorPlan,
        Elevation,
        Section,
        ProjectBrowser
    }

    public enum DisplayUnitType
    {
        DUT_METERS,
        DUT_MILLIMETERS,
        DUT_LITERS_PER_SECOND
    }

    /// <summary>
    /// Values are kept in feet (lengths) and cubic feet per second (air flows).
    /// </summary>
    public static class UnitUtils
    {
        public static double ConvertToInternalUnits(double value, DisplayUnitType unit)
        {
            return value / UnitsPerInternalUnit(unit);
        }

        public static double ConvertFromInternalUnits(double value, DisplayUnitType unit)
        {
            return value * UnitsPerInternalUnit(unit);
        }

        private static double UnitsPerInternalUnit(DisplayUnitType unit)
        {
            switch (unit)
            {
                case DisplayUnitType.DUT_METERS:
                    return 0.3048;
                case DisplayUnitType.DUT_MILLIMETERS:
                    return 304.8;
                case DisplayUnitType.DUT_LITERS_PER_SECOND:
                    return 28.316846592;
                default:
                    throw new ArgumentOutOfRangeException(nameof(unit));
            }
        }
    }
}
