using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DalneNex.Connect.Common;
using MagiQpd;
using Newtonsoft.Json.Linq;
using Qbase;
using RenriRix.Data;
using Xunit;

namespace DalneNex.Tests.Common
{
    public class QbaseHandlerTests
    {
        // A QPD stream of the records that write makes through the Qbase stand-in's API.
        private static MemoryStream Qpd(Action<CQbaseFile> write)
        {
            CQbaseFile file = new CQbaseFile();
            write(file);
            // The stream starts as null and writeStreamBuffer assigns it through the ref
            // parameter; it is returned as given.
            MemoryStream stream = null;
            file.writeStreamBuffer(ref stream);
            return stream;
        }

        /// <summary>
        /// Builds a handler for one product and variant, then checks whether GetProductData reports
        /// the record as found. It also checks what the call left in ProductClass, ProductCode,
        /// SizingMode and FamilyName. The properties are checked even when found is false, so they
        /// must hold fallback values then.
        /// </summary>
        private static void AssertProductData(MemoryStream qpd, string productID, string variantID,
            bool found, string productClass, string productCode, short sizingMode, string familyName)
        {
            QbaseHandler handler = new QbaseHandler("Tests", new ProductData { QpdStream = qpd, ProductID = productID, VariantID = variantID });

            // The stream is opened first and must open successfully; GetProductData then reads
            // from it.
            Assert.True(handler.OpenQpdStream());
            Assert.Equal(found, handler.GetProductData());
            Assert.Equal(productClass, handler.ProductClass);
            Assert.Equal(productCode, handler.ProductCode);
            Assert.Equal(sizingMode, handler.SizingMode);
            Assert.Equal(familyName, handler.FamilyName);
        }

        [Fact]
        public void GetProductDataFindsTheProductAndReadsItsParentsFamilyName()
        {
            MemoryStream qpd = Qpd(file =>
            {
                // F1 is a family record: its human-readable code becomes the family name of any
                // record that names F1 as its parent.
                file.createRec(cid.KitchenHood, "F1");
                file.setStr(aid.ProductCodeForHumanUsers, "Hood family");
                file.saveRec();
                file.createRec(cid.KitchenHood, "P1");
                file.setStr(aid.ProductCodeForHumanUsers, "HOOD-600");
                file.setShort(aid.SizingMode, 2);
                file.setStr(aid.ParentProductID, "F1");
                file.saveRec();
            });

            // P1 is found by its product id. The class is the name of its cid, the code is P1's
            // own human code, and the family name is read from the parent F1.
            AssertProductData(qpd, "P1", "V1", true, "KitchenHood", "HOOD-600", 2, "Hood family");
        }

        [Fact]
        public void GetProductDataByVariantWithoutCodeOrParentFallsBackToTheIds()
        {
            // Only a Damper record V2 exists, with no code, sizing mode or parent, so
            // GetProductData returns false. The class is still Damper, the code falls back to the
            // variant id V2, the sizing mode to 0 and the family name to the product id P2.
            AssertProductData(Qpd(file => file.createRec(cid.Damper, "V2")), "P2", "V2", false, "Damper", "V2", 0, "P2");
        }

        [Fact]
        public void GetQmodelWritesTheAttachmentOfTheAttachmentOrElseQmodelProduct()
        {
            MemoryStream qpd = Qpd(file =>
            {
                file.createRec(cid.KitchenHood, "P1");
                file.setStr(aid.AttachmentProductID, "A1");
                file.setStr(aid.QmodelProductID, "A2");
                file.saveRec();
                file.createRec(cid.KitchenHood, "P2");
                file.setStr(aid.QmodelProductID, "A2");
                file.saveRec();
                file.createRec(cid.KitchenHood, "P3");
                file.createRec(cid.QmodelAttachment, "A1");
                file.createRec(cid.QmodelAttachment, "A2");
            });
            // The stand-in has no API that gives a record its attachment: the two attachments are
            // written into its JSON, as base64 "Attachment" values of the records A1 and A2.
            JObject content = JObject.Parse(Encoding.UTF8.GetString(qpd.ToArray()));
            content["Records"].Single(r => (string)r["Id"] == "A1")["Attachment"] = new byte[] { 1, 2, 3 };
            content["Records"].Single(r => (string)r["Id"] == "A2")["Attachment"] = new byte[] { 4, 5 };
            qpd = new MemoryStream(Encoding.UTF8.GetBytes(content.ToString()));

            // P1 names both A1 as attachment and A2 as Qmodel, and gets A1's bytes, so the
            // attachment id wins. P2 names only A2, so the Qmodel id is used.
            foreach (var expected in new[] { new { Product = "P1", Bytes = new byte[] { 1, 2, 3 } }, new { Product = "P2", Bytes = new byte[] { 4, 5 } } })
            {
                string path = QbaseHandler.GetQmodel(qpd, cid.KitchenHood, expected.Product);
                try
                {
                    Assert.EndsWith(".qmd", path);
                    // Each Qmodel is written as a .qmd file under the add-in's temp folder, and
                    // each one is deleted after its check.
                    Assert.StartsWith(Utils.GetTempPath(), path);
                    Assert.Equal(expected.Bytes, File.ReadAllBytes(path));
                }
                finally
                {
                    Utils.DeleteTempFile(path);
                }
            }
            // P3 names neither id, so GetQmodel returns an empty string instead of a path.
            Assert.Equal(string.Empty, QbaseHandler.GetQmodel(qpd, cid.KitchenHood, "P3"));
        }

        [Fact]
        public void GetConnectionPortSizesReturnsTheRecordsPortSizes()
        {
            MemoryStream qpd = Qpd(file =>
            {
                file.createRec(cid.AirTerminal, "P1");
                // Connection 1 is round with diameter 125, and connection 2 is rectangular at 300
                // by 200; both come back in this order.
                file.setStructArray(aid.ConnectionPortSizes, new[] { new CConnectionPortSizes { connectionNumber = 1, diameter = 125 }, new CConnectionPortSizes { connectionNumber = 2, width = 300, height = 200 } });
                file.saveRec();
                file.createRec(cid.AirTerminal, "P2");
            });

            List<CConnectionPortSizes> sizes = QbaseHandler.GetConnectionPortSizes(qpd, cid.AirTerminal, "P1");

            Assert.Equal(new short[] { 1, 2 }, sizes.Select(s => s.connectionNumber));
            Assert.Equal(125, sizes[0].diameter);
            Assert.Equal(300, sizes[1].width);
            // A record with no port sizes gives an empty list, not null.
            Assert.Empty(QbaseHandler.GetConnectionPortSizes(qpd, cid.AirTerminal, "P2"));
        }
    }
}
