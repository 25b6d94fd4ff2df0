using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DalneNex.Connect.Common;
using MagiQpd;
using Newtonsoft.Json;
using RenriRix.Data;
using Xunit;

namespace DalneNex.Tests.Common
{
    public class QbaseHandlerTests
    {
        // A QPD stream in the Qbase stand-in's format.
        private static MemoryStream Qpd(params object[] records)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Format = "Qbase stand-in 1", Records = records })));
        }

        private static object Record(uint classId, string id, object attributes = null, byte[] attachment = null)
        {
            return new { ClassId = classId, Id = id, Attributes = attributes ?? new object(), Attachment = attachment };
        }

        private static object Value(string type, params object[] members)
        {
            return new { Type = type, Members = members };
        }

        private static void AssertProductData(MemoryStream qpd, string productID, string variantID,
            bool found, string productClass, string productCode, short sizingMode, string familyName)
        {
            QbaseHandler handler = new QbaseHandler("Tests", new ProductData { QpdStream = qpd, ProductID = productID, VariantID = variantID });

            Assert.True(handler.OpenQdpStream());
            Assert.Equal(found, handler.GetProductData());
            Assert.Equal(productClass, handler.ProductClass);
            Assert.Equal(productCode, handler.ProductCode);
            Assert.Equal(sizingMode, handler.SizingMode);
            Assert.Equal(familyName, handler.FamilyName);
        }

        [Fact]
        public void GetProductDataFindsTheProductAndReadsItsParentsFamilyName()
        {
            MemoryStream qpd = Qpd(
                Record(cid.KitchenHood, "F1", new Dictionary<string, object> { { "1505", Value("qbSTRING", "Hood family") } }),
                Record(cid.KitchenHood, "P1", new Dictionary<string, object>
                {
                    { "1505", Value("qbSTRING", "HOOD-600") },
                    { "1150", Value("qbINT16", 2) },
                    { "1509", Value("qbSTRING", "F1") }
                }));

            AssertProductData(qpd, "P1", "V1", true, "KitchenHood", "HOOD-600", 2, "Hood family");
        }

        [Fact]
        public void GetProductDataByVariantWithoutCodeOrParentFallsBackToTheIds()
        {
            AssertProductData(Qpd(Record(cid.Damper, "V2")), "P2", "V2", false, "Damper", "V2", 0, "P2");
        }

        [Fact]
        public void GetQmodelWritesTheAttachmentOfTheAttachmentOrElseQmodelProduct()
        {
            MemoryStream qpd = Qpd(
                Record(cid.KitchenHood, "P1", new Dictionary<string, object> { { "1549", Value("qbSTRING", "A1") }, { "1525", Value("qbSTRING", "A2") } }),
                Record(cid.KitchenHood, "P2", new Dictionary<string, object> { { "1525", Value("qbSTRING", "A2") } }),
                Record(cid.KitchenHood, "P3"),
                Record(cid.QmodelAttachment, "A1", attachment: new byte[] { 1, 2, 3 }),
                Record(cid.QmodelAttachment, "A2", attachment: new byte[] { 4, 5 }));

            foreach (var expected in new[] { new { Product = "P1", Bytes = new byte[] { 1, 2, 3 } }, new { Product = "P2", Bytes = new byte[] { 4, 5 } } })
            {
                string path = QbaseHandler.GetQmodel(qpd, cid.KitchenHood, expected.Product);
                try
                {
                    Assert.EndsWith(".qmd", path);
                    Assert.StartsWith(Utils.GetTempPath(), path);
                    Assert.Equal(expected.Bytes, File.ReadAllBytes(path));
                }
                finally
                {
                    Utils.DeleteTempFile(path);
                }
            }
            Assert.Equal(string.Empty, QbaseHandler.GetQmodel(qpd, cid.KitchenHood, "P3"));
        }

        [Fact]
        public void GetConnectionPortSizesReturnsTheRecordsPortSizes()
        {
            MemoryStream qpd = Qpd(
                Record(cid.AirTerminal, "P1", new Dictionary<string, object>
                {
                    { "1647", new
                        {
                            Type = "qbSTRUCT",
                            Struct = "MagiQpd.CConnectionPortSizes, MagiQpd",
                            Members = new[] { new CConnectionPortSizes { connectionNumber = 1, diameter = 125 }, new CConnectionPortSizes { connectionNumber = 2, width = 300, height = 200 } }
                        }
                    }
                }),
                Record(cid.AirTerminal, "P2"));

            List<CConnectionPortSizes> sizes = QbaseHandler.GetConnectionPortSizes(qpd, cid.AirTerminal, "P1");

            Assert.Equal(new short[] { 1, 2 }, sizes.Select(s => s.connectionNumber));
            Assert.Equal(125, sizes[0].diameter);
            Assert.Equal(300, sizes[1].width);
            Assert.Empty(QbaseHandler.GetConnectionPortSizes(qpd, cid.AirTerminal, "P2"));
        }
    }
}
