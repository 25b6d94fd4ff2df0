using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using RenriRix.Data;
using RenriRix.Enums;
using RenriRix.Interfaces;
using RenriRix.Utils.QPD;

namespace RenriRix
{
    /// <summary>
    /// Downloads a product's QPD data from the portal and makes it what the insert steps read.
    /// </summary>
    public static class ProductDataHandler
    {
        /// <summary>
        /// Returns the product's QPD attachment, read from its start. A failed download, such as
        /// for a product the portal does not have, throws a GALSARENException.
        /// </summary>
        public static MemoryStream GetProductAttachmentStream(IProductData data, string applicationId, ITokenProvider tokenProvider)
        {
            string url = string.Format(ConfigManager.GetUrl(DalneNexUrl.ProductAttachment), Uri.EscapeDataString(data.ProductID ?? string.Empty), Uri.EscapeDataString(applicationId ?? string.Empty));
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.Authorization] = "Bearer " + tokenProvider.GetToken();
                    byte[] attachment = client.DownloadData(url);
                    MemoryStream stream = new MemoryStream();
                    stream.Write(attachment, 0, attachment.Length);
                    stream.Position = 0;
                    return stream;
                }
            }
            catch (WebException ex)
            {
                throw ErrorHandler.CreateGALSARENException(ResourceCode.ErrorDefault, ex, string.Format("Downloading the data of product '{0}' failed.", data.ProductID));
            }
        }

        /// <summary>
        /// A family database keeps the product's family record, a size database only the chosen
        /// size (VariantID) of the family's sizes. The data's stream is replaced by the result.
        /// </summary>
        public static void FinalizeData(DalneNexConnectionInfo connectionInfo, ProductData data)
        {
            if (data.QpdStream == null)
                return;

            data.QpdStream.Position = 0;
            QbaseController qbase = new QbaseController(null);
            qbase.OpenQbaseFile(data.QpdStream);
            Dictionary<string, uint> records = qbase.ReadAllIDs();
            Dictionary<string, uint> sizes = qbase.ReadAllIDs<string>(null, (short)MagiQpdSrv.eaid.ID1509_qParentProductID, "EQ", data.ProductID);

            if (connectionInfo.CreateSizeDatabase)
                foreach (KeyValuePair<string, uint> size in sizes)
                    if (size.Key != data.VariantID)
                        qbase.RemoveEntry(size.Value, size.Key);

            uint familyClassID;
            if (!connectionInfo.CreateFamilyDatabase && data.ProductID != data.VariantID && records.TryGetValue(data.ProductID, out familyClassID))
                qbase.RemoveEntry(familyClassID, data.ProductID);

            data.QpdStream = qbase.GetStream();
            data.QpdStream.Position = 0;
            qbase.CloseQbaseFile();
        }

        /// <summary>
        /// The same as FinalizeData, for a product of the selection tool.
        /// </summary>
        public static void FinalizeDataSelectionTool(DalneNexConnectionInfo connectionInfo, SelectionToolProductData data)
        {
            FinalizeData(connectionInfo, data);
        }
    }
}
