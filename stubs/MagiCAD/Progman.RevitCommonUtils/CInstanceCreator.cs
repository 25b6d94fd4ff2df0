// Stand-in for MagiCAD's Revit helper library (Progman.RevitCommonUtils): lets the user place
// instances of a family type in the active view, each placement in a transaction of its own.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Progman.RevitCommonUtils
{
    public class CInstanceCreator
    {
        private readonly UIDocument uiDocument;
        private readonly FamilySymbol familySymbol;

        public CInstanceCreator(Application application, UIDocument uiDocument, FamilySymbol familySymbol)
        {
            this.uiDocument = uiDocument;
            this.familySymbol = familySymbol;
        }

        /// <summary>
        /// Returns the instances placed, or null when the user cancelled before placing any. A single
        /// instance placement ends after the first point the user clicks.
        /// </summary>
        public List<Element> placeInstances(bool singleInstance = false)
        {
            try
            {
                return uiDocument.PromptForFamilyInstancePlacement(familySymbol, singleInstance ? 1 : int.MaxValue).Select(uiDocument.Document.GetElement).ToList();
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return null;
            }
        }
    }
}
