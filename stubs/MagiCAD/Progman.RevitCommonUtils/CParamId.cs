// Stand-in for MagiCAD's Revit helper library (Progman.RevitCommonUtils): ids of the shared
// parameters MagiCAD keeps on Revit elements, each known by the parameter's name. MagiCAD's own
// parameter ids convert to the shared parameter that stores them.
using System;

namespace Progman.RevitCommonUtils
{
    public enum MagiParamId
    {
        PART_CLASS_ID
    }

    public class CParamId
    {
        public CParamId(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static explicit operator CParamId(MagiParamId id)
        {
            switch (id)
            {
                case MagiParamId.PART_CLASS_ID:
                    return CSharedParamId.EWA_PRODUCT_CLASS;
                default:
                    throw new ArgumentOutOfRangeException(nameof(id));
            }
        }
    }

    public static class CSharedParamId
    {
        public static readonly CParamId EWA_PRODUCT_CLASS = new CParamId("MC Product Class");
        public static readonly CParamId MEP_DUCT_HEIGHT = new CParamId("MC Height");
    }
}
