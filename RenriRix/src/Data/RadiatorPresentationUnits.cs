using MagiQpdSrv;

namespace RenriRix.Data
{
    /// <summary>
    /// The units the page shows radiator values in.
    /// </summary>
    public class RadiatorPresentationUnits
    {
        public unitId MassUnit { get; set; }
        public unitId PowerUnit { get; set; }
        public unitId TempUnit { get; set; }
        public unitId VolUnit { get; set; }
    }
}
