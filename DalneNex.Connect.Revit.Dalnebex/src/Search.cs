/*
 * Runs the ribbon button's command. It creates a ProductSelection from the shared settings and,
 * when initialization with the command data succeeds, adds the selected product.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DalneNex.Connect.Common;
using System;
using System.Reflection;

namespace DalneNex.Connect.Revit.Dalnebex
{
    [Transaction(TransactionMode.Manual)]
    public class Search : IExternalCommand
    {
        private ProductSelection product;

        public Search()
        {
            // Yields the full type name "DalneNex.Connect.Revit.Dalnebex.Search", which matches
            // the button's ClassName.
            string className = MethodBase.GetCurrentMethod().DeclaringType.ToString();
            this.product = new ProductSelection(GALSARENApp.AllSettings, className);
        }

        public Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            try
            {
                // When Initialize returns false, nothing is added and the command still reports
                // success. Exceptions are shown under the app name with their message and are then
                // reported as failure.
                if (this.product.Initialize(commandData))
                    this.product.AddProduct();
            }
            catch (Exception ex)
            {
                Utils.ShowErrorMessage(GALSARENApp.AllSettings.AppName, ex.Message);
                return Result.Failed;
            }
            return Result.Succeeded;
        }
    }
}
