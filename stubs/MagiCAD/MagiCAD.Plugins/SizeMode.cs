// Stand-in for MagiCAD's Revit business layer (MagiCAD.Plugins.Revit.BL): the sizing mode of a
// product; products sized up to ConnectionSets are made from their variant.
namespace MagiCAD.Plugins.Revit.BL
{
    public enum SizeMode
    {
        ConnectionSets = 2
    }
}
