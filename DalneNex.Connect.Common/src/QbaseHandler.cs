/*
 * Reads product details from a QPD database held in memory. Each static method opens its own
 * reader on the given stream, fetches one record by class and product ID, and closes the reader
 * before returning. The instance path calls OpenQpdStream first, then GetProductData, then
 * CloseQpdStream. All three share the single qbaseFile reader. GetProductData fills ProductClass,
 * ProductCode, SizingMode and FamilyName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenriRix.Interfaces;
using Qbase;
using MagiQpd;
using MagiCAD.Plugins.MagiDefines;
using MagiQpdSrv;
using RenriRix.Utils;
using QPD = RenriRix.Utils.QPD;
using System.IO;

namespace DalneNex.Connect.Common
{
    /// <summary>
    /// This class handles the Qbase read operations.
    /// </summary>
    public class QbaseHandler
    {
        private CQbaseFile qbaseFile;
        private string appName;
        private IProductData productData;

        /// <summary>
        /// qbaseFile starts empty here; OpenQpdStream must load productData.QpdStream before
        /// GetProductData can find anything.
        /// </summary>
        public QbaseHandler(string appName, IProductData productData)
        {
            this.appName = appName;
            this.productData = productData;
            qbaseFile = new CQbaseFile();
        }

        public string ProductClass { get; private set; }
        public string ProductCode { get; private set; }
        public short SizingMode { get; private set; }
        public string FamilyName { get; private set; }

        /// <summary>
        /// Follows the product record to its attachment record and writes that attachment to a new
        /// GUID-named .qmd file in the shared temp folder. Returns an empty string when the
        /// attachment is empty.
        /// </summary>
        public static string GetQmodel(MemoryStream qpdStream, uint classID, string productID)
        {
            string qmodelPath = string.Empty;
            CQbaseFile qbaseFile = new CQbaseFile();
            qbaseFile.readStreamBuffer(qpdStream);
            qbaseFile.fetchEqualRec(classID, productID);
            string attachmentProductID = string.Empty;
            // The attachment product ID attribute is tried first; the Qmodel product ID is used
            // only when that read fails.
            if (!qbaseFile.getStr((short)eaid.ID1549_qAttachmentProductID, ref attachmentProductID))
                qbaseFile.getStr((short)eaid.ID1525_qQmodelProductID, ref attachmentProductID);
            MemoryStream stream = new MemoryStream();
            // The attachment record is fetched under a fixed class ID, not under the product's own
            // classID.
            qbaseFile.fetchEqualRec(4476241, attachmentProductID);
            qbaseFile.getAttachment(ref stream);
            if (stream.Length > 0)
            {
                string tempPath = Utils.GetTempPath();
                int length = (int)stream.Length;
                byte[] bytes = new byte[length];

                stream.Read(bytes, 0, length);
                qmodelPath = string.Format("{0}\\{1}.qmd", tempPath, Guid.NewGuid().ToString());
                System.IO.File.WriteAllBytes(qmodelPath, bytes);
            }
            qbaseFile.closeDatabase();
            return qmodelPath;
        }

        /// <summary>
        /// Reads attribute 1647 as an array of structs whose element type is looked up at runtime,
        /// and casts each element to CConnectionPortSizes. Returns an empty list when no array
        /// comes back.
        /// </summary>
        public static List<CConnectionPortSizes> GetConnectionPortSizes(MemoryStream qpdStream, uint classID, string productID)
        {
            List<CConnectionPortSizes> list = new List<CConnectionPortSizes>();
            CQbaseFile qbaseFile = new CQbaseFile();
            qbaseFile.readStreamBuffer(qpdStream);
            qbaseFile.fetchEqualRec(classID, productID);
            Type type = global::RenriRix.Utils.QPD.eaid.TryGetComplexTypeForAttribute(1647, false);
            Array structArray = qbaseFile.getStructArray(1647, type);
            if (structArray != null)
                list = structArray.Cast<CConnectionPortSizes>().ToList();
            qbaseFile.closeDatabase();
            return list;
        }

        public bool OpenQpdStream()
        {
            // On failure the user sees an error box captioned with appName, and false is passed
            // back to the caller.
            bool result = qbaseFile.readStreamBuffer(productData.QpdStream);
            if (!result)
                Utils.ShowErrorMessage(appName, "Can not open QPD stream.");
            return result;
        }

        public void CloseQpdStream()
        {
            // Checking isFileOpen first means a call after a failed open, or a second call, does
            // not try to close again.
            if (qbaseFile != null && qbaseFile.isFileOpen())
                qbaseFile.closeDatabase();
        }

        /// <summary>
        /// Scans each class's records for an object ID equal to the product or variant ID, then
        /// reads the matched record's code, sizing mode and parent ID. It then fetches the parent
        /// record to get the family name. Returns true only when a parent ID was found and the
        /// parent's product code could be read.
        /// </summary>
        public bool GetProductData()
        {
            List<uint> classIDs = QPD.ecid.GetClassIDs();
            string magiCadProductID = string.Empty;
            uint equalID = 0;

            foreach (uint id in classIDs)
            {
                // fetchFirstMember and fetchNextMember step through the records of one class until
                // a call returns false.
                bool find = qbaseFile.fetchFirstMember(id);
                while (find)
                {
                    string objID = string.Empty;
                    qbaseFile.getObjId(ref objID);
                    if (string.Equals(productData.ProductID, objID) ||
                        string.Equals(productData.VariantID, objID))
                    {
                        ProductClass = QPD.ecid.GetClassName(id);
                        equalID = id;

                        if (string.IsNullOrEmpty(ProductClass))
                        {
                            Utils.ShowErrorMessage(appName, "Can not read product class for selected product from Qbase database.");
                            // This break leaves only the inner loop. ProductClass is still empty,
                            // so the outer loop goes on with the next class.
                            break;
                        }
                        string variantCode = string.Empty;
                        qbaseFile.getStr((short)eaid.ID1505_qProductCodeForHumanUsers, ref variantCode);
                        ProductCode = variantCode;
                        // Falls back to the variant ID when the human-readable code is missing.
                        if (string.IsNullOrEmpty(ProductCode))
                            ProductCode = productData.VariantID;

                        short sizingMode = 0;
                        // When the attribute is absent, SizingMode keeps its previous value, which
                        // is 0 on a new instance.
                        if (qbaseFile.getShort((short)eaid.ID1150_qSizingMode, ref sizingMode))
                            SizingMode = sizingMode;

                        qbaseFile.getStr((short)eaid.ID1509_qParentProductID, ref magiCadProductID);
                        break;
                    }
                    find = qbaseFile.fetchNextMember();
                }

                // A non-empty ProductClass marks a match and ends the scan over the remaining
                // classes.
                if (!string.IsNullOrEmpty(ProductClass))
                    break;
            }

            // A parent ID is looked up in the same class as the match; the parent's human-readable
            // code becomes FamilyName.
            if (!string.IsNullOrEmpty(magiCadProductID))
            {
                bool find = qbaseFile.fetchEqualRec(equalID, magiCadProductID);

                if (find)
                {
                    string familyName = string.Empty;
                    find = qbaseFile.getStr((short)eaid.ID1505_qProductCodeForHumanUsers, ref familyName);
                    FamilyName = familyName;
                }

                if (!find)
                    Utils.ShowErrorMessage(appName, "Cannot read family information from Qbase database." + Environment.NewLine +
                        "Product ID " + productData.ProductID);
                else
                    return true; //Should be the only one successful way to exit loop under here!
            }
            else
            {
                // With no parent ID, including when nothing matched, the product ID is used as the
                // family name and the method returns false.
                FamilyName = productData.ProductID;
            }
            return false;
        }        
    }
}
