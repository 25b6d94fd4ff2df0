namespace RenriRix.Data
{
    /// <summary>
    /// A product chosen in the selection tool.
    /// </summary>
    public class SelectionToolProductData : ProductData
    {
        public string PartClassName { get; set; }
    }
}
