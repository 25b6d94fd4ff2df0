// Stand-in for Revit's Autodesk.Revit.Creation (a document's factory of family instances) and
// Autodesk.Revit.DB.Structure's StructuralType.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural
    }
}

namespace Autodesk.Revit.Creation
{
    public class FamilyInstanceCreationData
    {
        public FamilyInstanceCreationData(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            Location = location;
            Symbol = symbol;
            Level = level;
        }

        internal XYZ Location { get; }

        internal FamilySymbol Symbol { get; }

        internal Level Level { get; }
    }

    /// <summary>
    /// Reached as Document.Create; it places instances inside the document's open transaction.
    /// </summary>
    public class Document
    {
        internal Document(DB.Document document)
        {
        }

        /// <summary>
        /// The instance stands at the point (none when the point is null) on the level.
        /// </summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            return new FamilyInstance(symbol, location, level);
        }

        public ICollection<ElementId> NewFamilyInstances2(List<FamilyInstanceCreationData> dataList)
        {
            return dataList.Select(data => NewFamilyInstance(data.Location, data.Symbol, data.Level, StructuralType.NonStructural).Id).ToList();
        }
    }
}
