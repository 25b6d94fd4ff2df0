using System.Globalization;

namespace RenriRix.Utils.QPD.Data
{
    /// <summary>
    /// A record with a numeric id, kept as its decimal string.
    /// </summary>
    public class Group : Entry
    {
        public Group(uint classID, int id)
            : base(classID, FormatID((uint)id))
        {
        }

        public uint IDNumber => uint.Parse(ID, CultureInfo.InvariantCulture);

        public static string FormatID(uint id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
