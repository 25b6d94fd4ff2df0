// Stand-in for the MagiQpdSrv library: the product server's part classes, disciplines, units and
// attribute ids, and the part class helpers. Only the members the project calls.
using System.Collections.Generic;
using System.Linq;
using MagiQpd;

namespace MagiQpdSrv
{
    public enum partClassId
    {
        PCId_notYetInitialized = 0,
        PCId_AirTerminal,
        PCId_Damper,
        PCId_KitchenHood,
        PCId_Luminaire,
    }

    public enum disciplineId
    {
        DId_notYetInitialized = 0,
        MMId_VentilationDiscipline,
        MMId_ElectricalDiscipline,
        SSId_ElectricalDiscipline,
        DDId_ElectricalDiscipline,
    }

    public enum unitId
    {
        UID_FLOW_L_S_10700 = 10700,
        UID_PRESSURE_PA_32700 = 32700,
        UID_VELOCITY_M_S_40700 = 40700,
    }

    /// <summary>
    /// QPD attribute ids as an enum, the number in each name.
    /// </summary>
    public enum eaid
    {
        ID0_notYetInitialized = 0,
        ID1150_qSizingMode = aid.SizingMode,
        ID1505_qProductCodeForHumanUsers = aid.ProductCodeForHumanUsers,
        ID1509_qParentProductID = aid.ParentProductID,
        ID1525_qQmodelProductID = aid.QmodelProductID,
        ID1549_qAttachmentProductID = aid.AttachmentProductID,
    }

    public static class QpdSrv
    {
        private static readonly Dictionary<partClassId, uint> classIds = new Dictionary<partClassId, uint>
        {
            { partClassId.PCId_AirTerminal, cid.AirTerminal },
            { partClassId.PCId_Damper, cid.Damper },
            { partClassId.PCId_KitchenHood, cid.KitchenHood },
            { partClassId.PCId_Luminaire, cid.Luminaire },
        };

        /// <summary>
        /// The QPD class of the part class, 0 for none.
        /// </summary>
        public static uint pcIdToQpdClassId(partClassId pcId)
        {
            uint classId;
            return classIds.TryGetValue(pcId, out classId) ? classId : 0;
        }

        /// <summary>
        /// The part class of the QPD class, PCId_notYetInitialized for none.
        /// </summary>
        public static partClassId qpdClassIdToPcId(uint classId)
        {
            return classIds.FirstOrDefault(pair => pair.Value == classId).Key;
        }
    }

    public class CProductSearch
    {
        public static disciplineId disciplineOfPartClass(partClassId pcId)
        {
            switch (pcId)
            {
                case partClassId.PCId_AirTerminal:
                case partClassId.PCId_Damper:
                case partClassId.PCId_KitchenHood:
                    return disciplineId.MMId_VentilationDiscipline;
                case partClassId.PCId_Luminaire:
                    return disciplineId.MMId_ElectricalDiscipline;
                default:
                    return disciplineId.DId_notYetInitialized;
            }
        }
    }
}
