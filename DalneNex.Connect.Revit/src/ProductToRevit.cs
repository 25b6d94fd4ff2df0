/*
 * Creates a Revit family from a product's data and places instances of it. AddProduct first
 * settles the family name, reusing the product code or ID unless a same-named family holds another
 * product class. It then creates the family inside one transaction and places instances, all
 * within a transaction group merged into one undo step. The transaction and the resulting family
 * symbol are kept in fields so CreateFamily and CreateFamilyInstance can share them.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MagiCAD.Plugins.MagiDefines;
using Progman.RevitCommonUtils;
using DalneNex.Connect.Common;
using MagiCAD.Plugins.Revit.BL;
using RenriRix.Interfaces;
using System.Linq;
using System.IO;
using System.Reflection;

namespace DalneNex.Connect.Revit
{
  public class ProductToRevit
  {
    private string appName;
    private Application app;
    private UIDocument uiDoc;
    private IProductData productData;
    private string rfaName;
    private string newRfaName;
    private FamilySymbol familySymbol;
    private Transaction tr;

    public ProductToRevit(string appName, Application app, UIDocument uiDoc, IProductData productData)
    {
      this.appName = appName;
      this.app = app;
      this.uiDoc = uiDoc;
      this.productData = productData;
      // The code is preferred; the ID is used only when the code is null or whitespace.
      rfaName = !string.IsNullOrWhiteSpace(this.productData.Code) ? this.productData.Code : this.productData.ProductID;
      StaticUtils.RemoveIllegalRfaCharacters(ref rfaName);
      newRfaName = rfaName;
    }

    public bool AddProduct()
    {
      bool result = false;
      // Renaming runs before the group opens, since it only reads the document and the group name
      // uses its result.
      RenameRFA();
      using (TransactionGroup group = new TransactionGroup(uiDoc.Document, "Insert " + newRfaName))
      {
        group.Start();
        tr = new Transaction(uiDoc.Document, "Create family");
        tr.Start("Create family");
        try
        {
          // When CreateFamily fails, it has already rolled tr back, so only success commits here.
          // The group is still assimilated.
          if (CreateFamily())
          {
            tr.Commit();
            result = CreateFamilyInstance();
          }

          group.Assimilate();
        }
        catch (System.Exception e)
        {
          // Any exception undoes everything in the group, including a committed family, and shows
          // the message.
          group.RollBack();
          Utils.ShowErrorMessage(appName, e.Message);
        }
      }

      return result;
    }

    private bool CreateFamily()
    {
      bool result = false;
      string resultMessages = string.Empty;            
      // Sizing modes up to ConnectionSets use VariantID as ProductID when one is given; other
      // modes use ProductID.
      CProductDataSettings settings = new CProductDataSettings()
      {
        SourceQb = productData.QpdStream,        
        ProductID = productData.SizingMode <= (int)SizeMode.ConnectionSets && !string.IsNullOrWhiteSpace(productData.VariantID) ?  productData.VariantID :  productData.ProductID,
        VariantID = productData.VariantID,
        SizingMode = productData.SizingMode,
        RfaName = newRfaName
      };

      settings.GetProductDimensions();
      // Templates are read from a FamilyTemplates folder beside this assembly.
      string folder = string.Format("{0}\\{1}", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FamilyTemplates"); 
      CFamilyCreator famCreator = new CFamilyCreator(app, uiDoc.Document, folder);
      // familySymbol is filled through ref and read later by CreateFamilyInstance.
      COperationResult opRes = famCreator.CreateFamily(settings, tr, ref familySymbol);
      if (opRes.result == COperationResult.ResultType.Failed)
      {
        tr.RollBack();
        foreach (COperationResultMessage resultMessage in opRes)
        {
          // Each message becomes one line of the form objectId: description.
          resultMessages = resultMessages + resultMessage.objectId + ": " + resultMessage.description + System.Environment.NewLine;
        }

        Utils.ShowErrorMessage(appName, resultMessages);
      }
      else
      {
        result = true;
      }

      return result;
    }

    private bool CreateFamilyInstance()
    {
      bool result = false;
      if (familySymbol != null)
      {
        CInstanceCreator instanceCreator = new CInstanceCreator(app, uiDoc, familySymbol);
        instanceCreator.placeInstances();
        result = true;
      }
      else
      {
        string errorMessage = "Family symbol is null";
        Utils.ShowErrorMessage(appName, errorMessage);
      }

      return result;
    }

    private void RenameRFA()
    {
      // Renaming is needed only when a same-named family carries a symbol of a different product
      // class.
      if (!ValidateRfaFileName())
      {
        //If the rfa name is duplicate in the project
        bool shouldRenameRFA = true;
        int i = 1;
        while (shouldRenameRFA)
        {
          // Adds a four-digit counter without doubling a trailing underscore. "Fan" gives
          // "Fan_0001" and "Fan_" also gives "Fan_0001", then _0002 and so on.
          if (rfaName.Substring(rfaName.Length - 1) == "_")
          {
            newRfaName = string.Format("{0}{1}", rfaName, (i.ToString("0000")));
          }
          else
          {
            newRfaName = string.Format("{0}_{1}", rfaName, (i.ToString("0000")));
          }

          i++;

          var families = new FilteredElementCollector(uiDoc.Document).OfClass(typeof(Family))
            .Cast<Family>().Where(family => family.Name.ToLower().Equals(newRfaName.ToLower()));
          // The search stops at the first free name, or at a taken name whose family has a symbol
          // of this product class, which is then reused. Otherwise the counter moves on.
          if (families != null && families.Count() > 0)
          {
            foreach (var family in families)
            {
              foreach (ElementId symId in family.GetFamilySymbolIds())
              {
                CElementParameters symParam = new CElementParameters(uiDoc.Document.GetElement(symId));
                int prodClass = 0;
                symParam.tryGetValue(CSharedParamId.EWA_PRODUCT_CLASS, ref prodClass);
                if (prodClass == productData.PartClassID)
                {
                  shouldRenameRFA = false;
                }
              }
            }
          }
          else
          {
            shouldRenameRFA = false;
          }
        }
      }
    }

    /// <summary>
    /// Returns true when no family has rfaName, compared case-insensitively, or when every symbol
    /// of such families has this product's class.
    /// </summary>
    private bool ValidateRfaFileName()
    {
      var families = new FilteredElementCollector(uiDoc.Document).OfClass(typeof(Family))
        .Cast<Family>().Where(family => family.Name.ToLower().Equals(rfaName.ToLower()));
      if (families != null && families.Count() > 0)
      {
        foreach (var family in families)
        {
          foreach (ElementId symId in family.GetFamilySymbolIds())
          {
            CElementParameters symParam = new CElementParameters(uiDoc.Document.GetElement(symId));
            int prodClass = 0;
            symParam.tryGetValue(CSharedParamId.EWA_PRODUCT_CLASS, ref prodClass);
            if (prodClass != productData.PartClassID)
            {
              return false;
            }
          }
        }    
      }

      return true;
    }
  }
}
