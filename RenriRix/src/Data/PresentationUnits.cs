using MagiQpdSrv;

namespace RenriRix.Data
{
    /// <summary>
    /// The units the page shows pressure drop, flow and velocity in.
    /// </summary>
    public class PresentationUnits
    {
        public unitId DpUnit { get; set; }
        public unitId qvUnit { get; set; }
        public unitId VeUnit { get; set; }
    }
}
