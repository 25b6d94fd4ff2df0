using System.Collections.Generic;
using DalneNex.Connect.Common.Models;
using MagiCAD.Plugins;
using RenriRix.Data;

namespace DalneNex.Connect.Common.Product
{
    /// <summary>
    /// What a platform's product selection provides: inserting a product or a hood chosen in the
    /// selection tool, and importing hoods from a file.
    /// </summary>
    public abstract class ProductSelectionBase
    {
        /// <summary>
        /// Extra data, as JSON, passed to the selection tool with the next browse.
        /// </summary>
        protected string jsonData = string.Empty;

        protected ProductSelectionBase(CommonSettings settings)
        {
        }

        public abstract void ImportHood(List<MagiCADProjectSystem> systems);

        protected abstract void InsertHood(KitchenHood kitchenHood, bool isImport = false);

        protected abstract void InsertProduct(SelectionToolProductData productData);

        protected abstract void FinalizeProductDataDataStream(SelectionToolProductData productData);

        protected abstract void UpdateConnectionInfo();
    }
}
