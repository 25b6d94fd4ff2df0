using System.IO;
using Newtonsoft.Json;
using RenriRix.Interfaces;

namespace RenriRix.Data
{
    /// <summary>
    /// A product as the page passes it. Every property is public and settable, since a derived
    /// copy is made property by property.
    /// </summary>
    public class ProductData : IProductData
    {
        [JsonIgnore]
        public MemoryStream QpdStream { get; set; }
        public string ProductID { get; set; }
        public string VariantID { get; set; }
        public string Code { get; set; }
        public string ClassName { get; set; }
        public int PartClassID { get; set; }
        public string DeviceType { get; set; }
        public short SizingMode { get; set; }
    }
}
