using System.Collections.Generic;
using System.IO;
using System.Linq;
using MagiCAD.Plugins;
using RenriRix.Data;

namespace DalneNex.Connect.Common.Models
{
    /// <summary>
    /// A kitchen hood as a .mchood file holds it: the products that make it up, where it goes and
    /// the systems and airflows it joins. Heights and levels are in millimetres, airflows in l/s.
    /// Strings start empty, so a value the file lacks counts as missing in the insert view.
    /// </summary>
    public class KitchenHood
    {
        public string UserCode { get; set; } = string.Empty;
        public int Height { get; set; }
        public int BottomLevelOfTheHood { get; set; }
        public int TopLevelOfTheHood { get; set; }
        public string ExtractSystemID { get; set; } = string.Empty;
        public string SupplySystemID { get; set; } = string.Empty;
        public bool IncludesSupplyDevice { get; set; }
        public double ExtractAirflow { get; set; }
        public double SupplyAirflow { get; set; }

        /// <summary>
        /// The element id, as text, of the level the hood is placed on.
        /// </summary>
        public string SelectedLevel { get; set; }

        public Position Position { get; set; } = new Position();

        /// <summary>
        /// The extract product, and the supply product when the hood has one.
        /// </summary>
        public SelectionToolProductDatas SelectionToolProductDatas { get; set; }

        /// <summary>
        /// The QPD data of each product, in the order of SelectionToolProductDatas. The product
        /// streams are not written to the file, so Init rebuilds them from these.
        /// </summary>
        public List<byte[]> QpdData { get; set; } = new List<byte[]>();

        /// <summary>
        /// The systems of the project to choose from. Set after Init, so the selected systems
        /// below are looked up on each read.
        /// </summary>
        public List<MagiCADProjectSystem> Systems { get; set; }

        public MagiCADProjectSystem SelectedExtractSystem => Systems?.FirstOrDefault(s => s.ID == ExtractSystemID);

        public MagiCADProjectSystem SelectedSupplySystem => Systems?.FirstOrDefault(s => s.ID == SupplySystemID);

        /// <summary>
        /// Gives each product its QPD stream back after the hood is read from a file.
        /// </summary>
        public void Init()
        {
            List<SelectionToolProductData> products = SelectionToolProductDatas?.ProductDataList ?? new List<SelectionToolProductData>();
            for (int i = 0; i < products.Count && i < QpdData.Count; i++)
            {
                products[i].QpdStream = new MemoryStream(QpdData[i]);
            }
        }
    }
}
