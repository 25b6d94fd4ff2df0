using System.IO;

namespace RenriRix.Interfaces
{
    /// <summary>
    /// A product chosen on the portal, with its downloaded QPD data.
    /// </summary>
    public interface IProductData
    {
        MemoryStream QpdStream { get; }
        string ProductID { get; }
        string VariantID { get; }
        string Code { get; }
        string ClassName { get; }
        int PartClassID { get; }
        string DeviceType { get; }
        short SizingMode { get; }
    }
}
