/*
 * Holds ribbon placement names: a tab name, a list of tab names, a ribbon name and an assembly
 * name.
 */
using System.Collections.Generic;

namespace DalneNex.Connect.Common
{
    public class UISettings
    {
        public string TabName { get; set; }
        public List<string> TabNames { get; set; }
        public string RibbonName { get; set; }
        public string AssemblyName { get; set; }
    }
}
