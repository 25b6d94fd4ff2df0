/*
 * Places a product chosen in the selection tool, either through the MagiCAD API or as a Revit
 * family. Insert first refreshes ActiveSettings from the product data and then picks the target.
 * Without MagiCAD, it builds a family only in plain Revit mode; with MagiCAD, the active button's
 * UseMagiCAD flag decides. Hoods take a separate path through HoodToRevit.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MagiCAD.Plugins.Revit.BL;
using DalneNex.Connect.Common;
using DalneNex.Connect.Common.Models;
using DalneNex.Connect.Revit.Product;
using DalneNex.Connect.Revit.Product.Hood;
using RenriRix;
using RenriRix.Data;
using System;

namespace DalneNex.Connect.Revit
{
  public class ProductCreator
  {
    private ApplicationSettings settings;
    private Application app;
    private UIDocument uiDoc;
    private SelectionToolProductData productData;
    private bool magiCADLoaded;

    public ProductCreator(ApplicationSettings settings, Application app, UIDocument uiDoc, SelectionToolProductData productData)
    {
      this.settings = settings;
      this.app = app;
      this.uiDoc = uiDoc;
      this.productData = productData;
      // Captured once here; later changes to the API client are not seen by this instance.
      magiCADLoaded = this.settings.MagiRevClient != null;
    }

    public bool Insert()
    {
      // A failure here skips insertion and is returned as false.
      bool success = UpdateActiveSettings();
      if (success)
      {
        if (!magiCADLoaded)
        {
          if (settings.PlainRevit)
          {
            success = AddProductToRevit();
          }
          else
          {
            Utils.ShowErrorMessage(settings.AppName, Resources.CannotAccssToMcRevApi);
            success = false;
          }
        }
        else
        {
          if (settings.ActiveSettings.UseMagiCAD)
          {
            success = AddProductToMagiCAD();
          }
          else
          {
            success = AddProductToRevit();
          }
        }
      }

      return success;
    }

    private bool UpdateActiveSettings()
    {
      RevitButton activeSettings = null;
      // ActiveSettings is replaced even when TakeActiveSettings reports failure.
      bool success = GALSARENRevitUtils.TakeActiveSettings(settings, productData, ref activeSettings);
      settings.ActiveSettings = activeSettings;
      return success;
    }

    private bool AddProductToMagiCAD()
    {
      // Electrical products are finalized first and then added by VariantID; all others use
      // ProductID.
      string productId = FinalizeProductData() ? productData.VariantID : productData.ProductID;
      ProductToMcRev revitProduct = new ProductToMcRev(settings, productData);
      return revitProduct.AddProduct(productId);
    }

    private bool AddProductToRevit()
    {
      bool success = false;
      // Stops before any family work when the active view is not valid for placement.
      success = GALSARENRevitUtils.CheckValidView(settings.AppName, uiDoc);
      if (!success)
      {
        return success;
      }

      ProductToRevit revitProduct = new ProductToRevit(settings.AppName, app, uiDoc, productData);
      success = revitProduct.AddProduct();
      return success;
    }

    private bool FinalizeProductData()
    {
      bool needsFinalizing = Utils.GetElectricalDisciplines().Contains(MagiQpdSrv.CProductSearch.disciplineOfPartClass((MagiQpdSrv.partClassId)productData.PartClassID));
      if (needsFinalizing)
      {
        // Electrical products are finalized with a size database instead of a family database.
        // Afterwards the flags are set to true and false, the ConnectionSettings constructor
        // defaults, whatever they held before.
        settings.ActiveSettings.ConnSettings.CreateFamilyDatabase = false;
        settings.ActiveSettings.ConnSettings.CreateSizeDatabase = true;
        RenriRix.ProductDataHandler.FinalizeData(settings.ActiveSettings.ConnSettings, productData);            
        settings.ActiveSettings.ConnSettings.CreateFamilyDatabase = true;
        settings.ActiveSettings.ConnSettings.CreateSizeDatabase = false;
      }

      return needsFinalizing;
    }

    /// <summary>
    /// Builds the hood family and instance without the active-settings or MagiCAD checks used by
    /// Insert.
    /// </summary>
    public void InsertHood(KitchenHood kitchenHood, bool isImport = false)
    {
      FamilyCreator famCreator = new FamilyCreator(uiDoc, app, settings.AppName);
      new HoodToRevit(kitchenHood, app, uiDoc, famCreator, isImport).AddHood();
    }
  }
}
