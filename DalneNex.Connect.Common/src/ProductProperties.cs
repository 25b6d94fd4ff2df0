/*
 * Pairs a part class with a system type. The constructor requires both, so every instance starts
 * with the two values set.
 */
using MagiCAD.Plugins.MagiDefines;
using MagiQpdSrv;

namespace DalneNex.Connect.Common
{
    public class ProductProperties
    {
        public ProductProperties(partClassId partClass, EWA_SystemType system)
        {
            PartClass = partClass;
            MagiCADSystem = system;
        }

        public partClassId PartClass { get; set; }
        public EWA_SystemType MagiCADSystem { get; set; }
    }
}
