// Stand-in for the MagiQpd library: the catalogues of QPD attribute ids (aid) and class ids (cid),
// and the struct classes of complex attribute values. Only what the project names or finds by
// reflection: the value of attribute X is of class C<X>.
namespace MagiQpd
{
    /// <summary>
    /// QPD attribute ids.
    /// </summary>
    public class aid
    {
        public const short SizingMode = 1150;
        public const short ProductCodeForHumanUsers = 1505;
        public const short ParentProductID = 1509;
        public const short QmodelProductID = 1525;
        public const short AttachmentProductID = 1549;
        public const short ConnectionPortSizes = 1647;
    }

    /// <summary>
    /// QPD class ids: three-letter codes packed low byte first, as 4476241 is "QMD".
    /// </summary>
    public class cid
    {
        public const uint AirTerminal = 4478017;      // ATD
        public const uint Damper = 5262660;           // DMP
        public const uint KitchenHood = 4476744;      // HOD
        public const uint Luminaire = 5068108;        // LUM
        public const uint QmodelAttachment = 4476241; // QMD: records holding a Qmodel (.qmd) file
    }

    /// <summary>
    /// One element of attribute ConnectionPortSizes: the size of one connection port, in mm.
    /// </summary>
    public class CConnectionPortSizes
    {
        public short connectionNumber;
        public double diameter;
        public double width;
        public double height;
    }
}
