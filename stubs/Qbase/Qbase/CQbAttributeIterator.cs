// Stand-in for the Qbase library's CQbAttributeIterator and qbDatatypeId: the list of the active
// record's attributes with their data type and member count. Only the members the project calls.
using System.Collections.Generic;

namespace Qbase
{
    /// <summary>
    /// Data types of attribute members. A member count above one makes an array.
    /// </summary>
    public enum qbDatatypeId
    {
        qbVOID = 0,
        qbCHAR,
        qbINT16,
        qbINT32,
        qbREAL32,
        qbREAL64,
        qbSTRING,
        qbSTRUCT,
        qbENUM,
        qbSTRENUMID,
        qbSTENUMID,
        qbLISTCMP,
        qbBITMAP,
    }

    /// <summary>
    /// Filled by CQbaseFile.getAttributeIterator, in ascending attribute id order.
    /// </summary>
    public class CQbAttributeIterator
    {
        internal List<KeyValuePair<short, CQbAttribute>> attributes = new List<KeyValuePair<short, CQbAttribute>>();

        public int nmbOfAttributes()
        {
            return attributes.Count;
        }

        public bool getAttIdAt(int index, ref short attrId)
        {
            if (index < 0 || index >= attributes.Count)
                return false;
            attrId = attributes[index].Key;
            return true;
        }

        public bool getAttInfoAt(int index, ref short attrId, ref qbDatatypeId dataType, ref short subType, ref short memberSize)
        {
            if (!getAttIdAt(index, ref attrId))
                return false;
            dataType = attributes[index].Value.Type;
            subType = 0;
            memberSize = (short)attributes[index].Value.Members.Count;
            return true;
        }
    }
}
