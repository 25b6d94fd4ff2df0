// Stand-in for MagiCAD's Revit helper library (Progman.RevitCommonUtils): the product a family is
// made from, taken from its QPD stream (SourceQb): the record of ProductID in the class of its part
// class, and the sizes of its connection ports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MagiQpd;
using MagiQpdSrv;
using Qbase;

namespace Progman.RevitCommonUtils
{
    public class CProductDataSettings
    {
        public MemoryStream SourceQb { get; set; }

        public string ProductID { get; set; }

        public string VariantID { get; set; }

        public int SizingMode { get; set; }

        public string RfaName { get; set; }

        /// <summary>
        /// PCId_notYetInitialized until GetProductDimensions finds the product.
        /// </summary>
        public partClassId PartClass { get; private set; }

        public List<CConnectionPortSizes> PortSizes { get; private set; } = new List<CConnectionPortSizes>();

        /// <summary>
        /// False when the stream does not hold the product.
        /// </summary>
        public bool GetProductDimensions()
        {
            CQbaseFile qbaseFile = new CQbaseFile();
            if (SourceQb == null || !qbaseFile.readStreamBuffer(SourceQb))
            {
                return false;
            }

            foreach (partClassId partClass in Enum.GetValues(typeof(partClassId)))
            {
                uint classId = QpdSrv.pcIdToQpdClassId(partClass);
                if (classId != 0 && qbaseFile.fetchEqualRec(classId, ProductID))
                {
                    PartClass = partClass;
                    Array ports = qbaseFile.getStructArray(aid.ConnectionPortSizes, typeof(CConnectionPortSizes));
                    PortSizes = ports?.Cast<CConnectionPortSizes>().ToList() ?? new List<CConnectionPortSizes>();
                    return true;
                }
            }

            return false;
        }
    }
}
