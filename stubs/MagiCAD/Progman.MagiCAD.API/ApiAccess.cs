// Stand-in for MagiCAD for Revit's access API (Progman.MagiCAD.API.V1): what a server that was
// granted access reads (MagiCAD's version, language, market area and presentation units, given as
// MagiQpdSrv unit ids) and does (adds products to MagiCAD's dataset and starts their installation).
// The dataset is the state that a host or test looks at.
using System.Collections.Generic;
using System.IO;
using MagiQpdSrv;
using Qbase;

namespace Progman.MagiCAD.API.V1
{
    public interface IApiAccess
    {
        ApiInfo Info { get; }

        ApiFunctions Api { get; }
    }

    public enum ApiStatusCode
    {
        Ok,
        ProtocollProductUnknown,
        ConnectorError
    }

    public class ApiInfo
    {
        private readonly ActiveUnitSet units = new ActiveUnitSet();

        public string MagiCADVersion { get; set; } = "171";

        public string UiLanguage { get; set; } = "en-GB";

        public string MarketArea { get; set; } = string.Empty;

        public ActiveUnitSet ActiveUnits()
        {
            return units;
        }
    }

    public class ActiveUnitSet
    {
        public FlowUnits DuctingUnits { get; } = new FlowUnits();

        public FlowUnits PipingUnits { get; } = new FlowUnits();

        public RadiatorUnits RadiatorUnits { get; } = new RadiatorUnits();
    }

    public class FlowUnits
    {
        public int DpUnit { get; set; } = 32700;

        public int QvUnit { get; set; } = 10700;

        public int VeUnit { get; set; } = 40700;
    }

    public class RadiatorUnits
    {
        public int MassUnit { get; set; }

        public int PowerUnit { get; set; }

        public int TempUnit { get; set; }

        public int VolUnit { get; set; }
    }

    public class ApiFunctions
    {
        public ProductManagement ProductManagement { get; } = new ProductManagement();
    }

    /// <summary>
    /// MagiCAD's dataset of products, each kept under its product id with its part class, device
    /// type and QPD data. A product is unknown when its QPD stream holds no record of it in the
    /// class of its part class, and can be installed once it is in the dataset under its part class.
    /// </summary>
    public class ProductManagement
    {
        public Dictionary<string, DatasetProduct> Dataset { get; } = new Dictionary<string, DatasetProduct>();

        public ApiStatusCode AddProductToDataset(MemoryStream qpdStream, int partClass, string deviceType, ref string productId)
        {
            CQbaseFile qbaseFile = new CQbaseFile();
            if (qpdStream == null || !qbaseFile.readStreamBuffer(qpdStream) ||
                !qbaseFile.fetchEqualRec(QpdSrv.pcIdToQpdClassId((partClassId)partClass), productId))
            {
                return ApiStatusCode.ProtocollProductUnknown;
            }

            Dataset[productId] = new DatasetProduct { PartClass = partClass, QpdData = qpdStream.ToArray() };
            return ApiStatusCode.Ok;
        }

        public ApiStatusCode StartProductInstallation(int partClass, string productId)
        {
            DatasetProduct product;
            if (productId == null || !Dataset.TryGetValue(productId, out product) || product.PartClass != partClass)
            {
                return ApiStatusCode.ProtocollProductUnknown;
            }
            return ApiStatusCode.Ok;
        }
    }

    public class DatasetProduct
    {
        public int PartClass { get; set; }

        public byte[] QpdData { get; set; }
    }
}
