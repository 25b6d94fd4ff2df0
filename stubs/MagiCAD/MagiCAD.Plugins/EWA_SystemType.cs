// Stand-in for MagiCAD's definitions (MagiCAD.Plugins.MagiDefines): MagiCAD's classification of air
// systems.
namespace MagiCAD.Plugins.MagiDefines
{
    public enum EWA_SystemType
    {
        UNDEFINED,
        SUPPLY,
        SUPPLY_RETURN,
        EXTRACT,
        EXTRACT_RETURN
    }
}
