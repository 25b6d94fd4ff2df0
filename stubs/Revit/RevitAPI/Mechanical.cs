// Stand-in for Revit's Autodesk.Revit.DB.Mechanical: duct systems and their types.
namespace Autodesk.Revit.DB.Mechanical
{
    public enum DuctSystemType
    {
        SupplyAir,
        ReturnAir
    }

    public class MechanicalSystem : MEPSystem
    {
        public MechanicalSystem(Document document, string name) : base(document, name)
        {
        }
    }
}
