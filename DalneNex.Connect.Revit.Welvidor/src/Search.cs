using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DalneNex.Connect.Common;
using System;
using System.Reflection;

namespace DalneNex.Connect.Revit.Welvidor
{
    /// <summary>
    /// Revit opens no transaction for a manual-mode command, so any model change made while placing
    /// the product must run inside a transaction the command opens itself.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class Search : IExternalCommand
    {
        /// <summary>
        /// Product object to handle the plugin process
        /// </summary>
        private ProductSelection product;

        /// <summary>
        /// Constructor of <see cref="DalneNex.Connect.Revit.Welvidor.Search"/>
        /// </summary>
        public Search()
        {
            // Get current class name
            string MethodClassName = MethodInfo.GetCurrentMethod().DeclaringType.ToString();

            // Initialize new instance of Product class
            product = new ProductSelection(GALSARENApp.AllSettings, MethodClassName);
        }

        /// <summary>
        /// Public command for Revit External Command 
        /// </summary>
        /// <param name="commandData">Revit Program Command</param>
        /// <param name="message">Application message</param>
        /// <param name="elements">Set of elements</param>
        /// <returns></returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Any exception from initialization or placement is shown in a dialog titled with the
            // application name, and the command reports Failed to Revit.
            try
            {
                // Process initialization
                if (product.Initialize(commandData))
                {
                    // Loads Manufacturer catalog information
                    product.AddProduct();
                }
            }
            catch (Exception Ex)
            {
                // Show error message
                Utils.ShowErrorMessage(GALSARENApp.AllSettings.AppName, Ex.Message);

                // Error layer of external event
                return Result.Failed;
            }
            // Also reached when Initialize returns false, so a skipped placement still reports
            // success.
            return Result.Succeeded;
        }
    }
}
