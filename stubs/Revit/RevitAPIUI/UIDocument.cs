// Stand-in for Revit's Autodesk.Revit.UI.UIDocument and its Selection: the open document, its active
// view and the interactive steps on it. No user answers here: a host or test sets the answers
// beforehand (Selection.Picks, UIDocument.Placements), one a step, and a step with no answer set is
// cancelled as if Esc were pressed, throwing Autodesk.Revit.Exceptions.OperationCanceledException.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.UI
{
    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection(document);
        }

        public Document Document { get; }

        /// <summary>
        /// Set by the host; instances placed interactively go to its level.
        /// </summary>
        public View ActiveView { get; set; }

        public Selection Selection { get; }

        /// <summary>
        /// The points (in feet) the user would click, one list each placement.
        /// </summary>
        public Queue<IList<XYZ>> Placements { get; } = new Queue<IList<XYZ>>();

        /// <summary>
        /// Places an instance of the symbol at each point of the next set placement, at most
        /// maxInstances of them, in a transaction of its own, and returns their ids. Cancelled when
        /// no placement is set.
        /// </summary>
        public IList<ElementId> PromptForFamilyInstancePlacement(FamilySymbol symbol, int maxInstances = int.MaxValue)
        {
            Console.WriteLine($"Place {symbol.Name}: click points, Esc to finish.");
            if (Placements.Count == 0)
            {
                throw new Exceptions.OperationCanceledException("The placement was cancelled.");
            }
            Transaction transaction = new Transaction(Document, "Place " + symbol.Name);
            transaction.Start();
            symbol.Activate();
            List<ElementId> ids = Placements.Dequeue().Take(maxInstances).Select(point => Document.Create.NewFamilyInstance(point, symbol, ActiveView?.GenLevel, StructuralType.NonStructural).Id).ToList();
            transaction.Commit();
            return ids;
        }
    }

    /// <summary>
    /// The user's selection in the document.
    /// </summary>
    public class Selection
    {
        private readonly Document document;

        internal Selection(Document document)
        {
            this.document = document;
        }

        /// <summary>
        /// The elements the user would pick, one list each PickElements call.
        /// </summary>
        public Queue<IList<ElementId>> Picks { get; } = new Queue<IList<ElementId>>();

        /// <summary>
        /// Shows the prompt in the status bar (here the console) and returns the next set pick.
        /// Cancelled when no pick is set.
        /// </summary>
        public IList<Element> PickElements(string statusPrompt)
        {
            Console.WriteLine(statusPrompt);
            if (Picks.Count == 0)
            {
                throw new Exceptions.OperationCanceledException("The selection was cancelled.");
            }
            return Picks.Dequeue().Select(document.GetElement).ToList();
        }
    }
}
