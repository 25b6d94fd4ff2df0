// Stand-in for MagiCAD's plug-in library (MagiCAD.Plugins): one MEP system of the open project, as a
// plug-in is shown it. ID is the Revit system's UniqueId.
namespace MagiCAD.Plugins
{
    public class MagiCADProjectSystem
    {
        public string ID { get; set; }

        public string Name { get; set; }
    }
}
