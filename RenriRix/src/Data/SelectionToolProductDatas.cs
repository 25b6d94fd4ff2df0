using System.Collections.Generic;

namespace RenriRix.Data
{
    /// <summary>
    /// A set of products chosen together in the selection tool, such as a hood's devices.
    /// </summary>
    public class SelectionToolProductDatas
    {
        public List<SelectionToolProductData> ProductDataList { get; set; }
    }
}
