/*
 * Holds the data for one ribbon or menu button: its texts, three images, a separator flag and a
 * list of part properties. The constructor sets UseMagiCAD to true and PartProperties to an empty
 * list.
 */
using System.Collections.Generic;
using System.Drawing;

namespace DalneNex.Connect.Common
{
    public class Button
    {
        public Button()
        {
            UseMagiCAD = true;
            // Starting with an empty list lets callers add entries without a null check.
            PartProperties = new List<ProductProperties>();
        }

        public string ButtonName { get; set; }
        public string ButtonText { get; set; }
        public string ClassName { get; set; }
        public string LongDescription { get; set; }
        public string ToolTip { get; set; }
        public Image ToolTipImage { get; set; }
        public Image LargeImage { get; set; }
        public Image Image { get; set; }
        public bool UseMagiCAD { get; set; }
        public bool MenuSeparator { get; set; }
        public List<ProductProperties> PartProperties { get; set; }
    }
}
