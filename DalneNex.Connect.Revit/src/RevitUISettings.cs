/*
 * Adds a list of ribbon buttons to UISettings; the constructor starts the list empty rather than
 * null.
 */
using System.Collections.Generic;

using DalneNex.Connect.Common;

namespace DalneNex.Connect.Revit
{
    public class RevitUISettings : UISettings
    {
        public RevitUISettings() : base()
        {
            this.Buttons = new List<RevitButton>();
        }
        public List<RevitButton> Buttons { get; set; }
    }
}
