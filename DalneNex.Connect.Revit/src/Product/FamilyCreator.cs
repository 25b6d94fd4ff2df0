/*
 * Creates a Revit family symbol for a product inside a single transaction. It builds creation
 * settings from the product data and resolves product dimensions, then hands the work to
 * CFamilyCreator with templates from a FamilyTemplates folder beside this assembly. A failed
 * result rolls the transaction back and shows the reported entries as an error; any other result
 * commits.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Mechanical;
using RenriRix.Interfaces;
using Progman.RevitCommonUtils;
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DalneNex.Connect.Common;
using DalneNex.Connect.Revit.Product.Hood;
using MagiCAD.Plugins.Revit.BL;

namespace DalneNex.Connect.Revit.Product
{

    public class FamilyCreator
    {

        readonly UIDocument uiDocument;
        readonly Autodesk.Revit.ApplicationServices.Application application;
        readonly string appName;
        /// <summary>
        /// Passed by ref to CreateFamily and returned after either outcome, so after a failure the
        /// caller receives whatever value this field holds.
        /// </summary>
        FamilySymbol familySymbol;

        public FamilyCreator(UIDocument uiDocument,
        Autodesk.Revit.ApplicationServices.Application application, string appName)
        {
            this.uiDocument = uiDocument;
            this.application = application;
            this.appName = appName;
        }

        public FamilySymbol Create(IProductData productData)
        {
            string transactionName = "Create family";
            Transaction transaction = new Transaction(uiDocument.Document, transactionName);
            transaction.Start();
            // ProductID takes VariantID when SizingMode is at or below ConnectionSets and
            // VariantID is not blank; otherwise it keeps productData.ProductID.
            CProductDataSettings pds = new CProductDataSettings
            {
                SourceQb = productData.QpdStream,
                ProductID = (productData.SizingMode <= (int)SizeMode.ConnectionSets && !String.IsNullOrWhiteSpace(productData.VariantID)) ? productData.VariantID : productData.ProductID,
                VariantID = productData.VariantID,
                SizingMode = productData.SizingMode,
                RfaName = DalneNex.Connect.Revit.Product.Hood.RfaNameFormatter.GetRfaName(productData, uiDocument)
            };

            pds.GetProductDimensions();
            // Templates are looked up in a FamilyTemplates subfolder of the directory holding the
            // executing assembly.
            string templatePath = $@"{System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)}\FamilyTemplates"; 
            COperationResult copResult = new CFamilyCreator(application, uiDocument.Document, templatePath).CreateFamily(pds, transaction, ref familySymbol);

            if (copResult.result == COperationResult.ResultType.Failed)
            {
                transaction.RollBack();
                // Each result entry becomes one line, "objectId: description".
                string description = String.Join(Environment.NewLine, copResult.Select(o => $"{o.objectId}: {o.description}"));
                Utils.ShowErrorMessage(appName, description);
            }
            else
            {
                transaction.Commit();
            }
            return familySymbol;
        }
    }
}
