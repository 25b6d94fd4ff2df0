/*
 * Drives one run of the product selection tool inside Revit. The constructor picks the button
 * settings whose ClassName matches and points the temp path at the cache folder. Initialize must
 * run next, since it stores the Revit application and document, refreshes connection settings and
 * downloads updates. SelectDucts can then add duct data to jsonData, and AddProduct opens the
 * product browser with it and inserts the result. ImportHood reads hood files and inserts each
 * confirmed hood.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MagiCAD.Plugins.MagiDefines;
using DalneNex.Connect.Revit.Product.Hood;
using RenriRix;
using RenriRix.Data;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalneNex.Connect.Common;
using DalneNex.Connect.Common.Models;
using DalneNex.Connect.Common.Product;
using DalneNex.Connect.Common.Views;

namespace DalneNex.Connect.Revit
{
  public class ProductSelection : ProductSelectionBase
  {
    private ApplicationSettings settings;
    private UIDocument uiDoc;
    private Application app;

    public ProductSelection(ApplicationSettings settings, string className)
      : base(settings)
    {
      this.settings = settings;
      // ActiveSettings becomes null when no button has the given class name; Initialize then skips
      // the settings refresh.
      this.settings.ActiveSettings = this.settings.RevitSettings.Buttons.ToList().FirstOrDefault(c => c.ClassName == className);
      // Temp files go into a folder named after CacheFolder under the system temp directory.
      RenriRix.ConfigManager.GALSARENTempPath = Path.GetFullPath(Path.Combine(Path.GetTempPath(), this.settings.CacheFolder));
    }

    public SelectionToolProductData ProductData { get; private set; }

    public bool Initialize(ExternalCommandData commandData)
    {
      // Returns false when MagiCAD is missing outside plain Revit mode, or when DownloadUpdate
      // reports a positive count, and true otherwise. jsonData is also cleared, so SelectDucts
      // starts fresh.
      bool noQuestions = false;
      jsonData = string.Empty;
      this.app = commandData.Application.Application;
      this.uiDoc = commandData.Application.ActiveUIDocument;
      if (settings.MagiRevClient == null && !settings.PlainRevit)
      {
        Utils.ShowErrorMessage(settings.AppName, Resources.CannotAccssToMcRevApi);
        return false;
      }

      if (settings.ActiveSettings != null)
      {
        // UpdateSettings edits the button's ConnSettings in place, so its return value is not
        // needed.
        ConnectionSettings.UpdateSettings(settings.MagiRevClient, settings.ActiveSettings.ConnSettings, app, settings.AppType);
      }

      int updateInstalled = settings.PluginUpdater.DownloadUpdate();
      if (updateInstalled > 0)
      {
        noQuestions = false;
      }
      else
      {
        noQuestions = true;
      }

      return noQuestions;
    }

    public void SelectDucts()
    {
      InputData inputData = new InputData(uiDoc);
      string jsonString;
      inputData.GetAirFlowsAndPressuresFromDucts(
        settings.AppName,
       "Select ducts for air handling unit and hit Finish button or continue without data by pressing Esc key",
        out jsonString);

      // Appends rather than replaces, so jsonData holds only the duct JSON after Initialize has
      // cleared it.
      jsonData = String.Format("{0}{1}", jsonData, jsonString);
    }

    public void AddProduct()
    {
      // Runs the browser inside a CultureSettings scope built from the Revit version number and UI
      // language.
      using (new CultureSettings(GALSARENRevitUtils.GetUILanguage(app.VersionNumber, app.Language)))
      {
        ProductData = DalneNexBrowserCtrl.Instance.BrowseSelectionToolProducts(settings.ActiveSettings.ConnSettings, jsonData);
        if (ProductData != null)
        {
          ProductCreator productCreator = new ProductCreator(settings, app, uiDoc, ProductData);
          productCreator.Insert();
        }
      }
    }

    public override void ImportHood(List<MagiCAD.Plugins.MagiCADProjectSystem> systems)
    {
      var openFileDialog = new OpenFileDialog
      {
        Filter = "Hood export file (*.mchood)|*.mchood|All files (*.*)|*.*"
      };
      if (openFileDialog.ShowDialog() == true)
      {
        // The extension check is exact, so a file named with .MCHOOD in capitals is rejected.
        if (Path.GetExtension(openFileDialog.FileName) == ".mchood")
        {
          using (StreamReader reader = new StreamReader(openFileDialog.FileName))
          {
            List<KitchenHood> importedObject = null;
            try
            {
              // Any read failure lands in the catch and imports nothing. This includes a file that
              // deserializes to null and so fails at ForEach.
              importedObject = JsonConvert.DeserializeObject<List<KitchenHood>>(reader.ReadToEnd());
              importedObject.ForEach(hood =>
              {
                // Each hood is initialized and given the caller's systems before any hood is shown
                // for editing.
                hood.Init();
                hood.Systems = systems;
              });
            }
            catch (Exception e)
            {
              importedObject = null;
              Utils.ShowErrorMessage(settings.AppName, "The imported hood file could not be read: " + e.Message);
            }

            if (importedObject != null)
            {
              importedObject.ForEach(hood =>
              {
                // The level list, as pairs of name and id string, is rebuilt for every hood.
                var levels = new FilteredElementCollector(uiDoc.Document).
                    OfClass(typeof(Level)).ToElements().
                    Cast<Level>().
                    Select(l => new KeyValuePair<string, string>(l.Name, l.Id.ToString())).
                    ToList();
                HoodInsertView view = new HoodInsertView(hood, isImport: true, levels: levels);
                // ShowHoodView hands back the edited hood through the lambda parameter, and only a
                // confirmed dialog inserts it.
                if (view.ShowHoodView(out hood))
                {
                  InsertHood(hood, isImport: true);
                }
              }
              );
            }
          }
        }
        else
        {
          Utils.ShowErrorMessage(settings.AppName, "Only .mchood files can be imported.");
        }
      }
    }

    protected override void InsertHood(KitchenHood kitchenHood, bool isImport = false)
    {
      // ProductData may still be null when hoods are imported before AddProduct; InsertHood does
      // not read it.
      ProductCreator kitchenHoodCreator = new ProductCreator(settings, app, uiDoc, ProductData);
      kitchenHoodCreator.InsertHood(kitchenHood, isImport);
    }

    protected override void InsertProduct(SelectionToolProductData productData)
    {
    }

    protected override void FinalizeProductDataDataStream(SelectionToolProductData productData)
    {
    }

    protected override void UpdateConnectionInfo()
    {
    }
  }
}
