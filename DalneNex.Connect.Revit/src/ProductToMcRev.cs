/*
 * Hands a product's data stream to MagiCAD through its API. The product is first added to the
 * dataset, then its installation is started, and each status code is turned into a success flag.
 */
using Autodesk.Revit.DB;
using Progman.MagiCAD.API.V1;
using DalneNex.Connect.Common;
using RenriRix;
using RenriRix.Interfaces;

namespace DalneNex.Connect.Revit
{
  public class ProductToMcRev
  {
    private ApplicationSettings settings;
    private IProductData productData;

    public ProductToMcRev(ApplicationSettings settings, IProductData productData)
    {
      this.settings = settings;
      this.productData = productData;
    }

    public bool AddProduct(string id)
    {
      bool isOk = false;
      int prodClass = productData.PartClassID;
      string devType = productData.DeviceType;
      // Without an API object, nothing is sent and false is returned after the message.
      IApiAccess magiRevClient = settings.MagiRevClient as IApiAccess;
      if (magiRevClient != null)
      {
        // The call may replace id through ref, and the installation below uses that value.
        ApiStatusCode apiStatusCode = magiRevClient.Api.ProductManagement.AddProductToDataset(productData.QpdStream, prodClass, devType, ref id);
        isOk = CheckResultFromMagiCAD(apiStatusCode);
        if (isOk)
        {
          apiStatusCode = magiRevClient.Api.ProductManagement.StartProductInstallation(prodClass, id);
          isOk = CheckResultFromMagiCAD(apiStatusCode);
        }
      }
      else
      {
        Utils.ShowErrorMessage(settings.AppName, Resources.CannotAccssToMcRevApi);
      }

      return isOk;
    }

    private bool CheckResultFromMagiCAD(ApiStatusCode magiResult)
    {
      bool isOk = false;
      // An unknown product shows a message and ConnectorError fails silently. Every other status
      // code, not only success, counts as ok.
      if (magiResult == ApiStatusCode.ProtocollProductUnknown)
      {
        Utils.ShowErrorMessage(settings.AppName, Resources.ProductClassNotSupported);
      }
      else if (magiResult == ApiStatusCode.ConnectorError)
      {
        // Nothing should be done        
      }
      else
      {
        isOk = true;
      }

      return isOk;
    }
  }
}
