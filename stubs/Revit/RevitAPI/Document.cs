// Stand-in for Revit's Autodesk.Revit.DB.Document: an in-memory project of elements. Every change
// to it is made inside an open transaction and can be undone by rolling that transaction (or its
// group) back.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        private readonly SortedDictionary<int, Element> elements = new SortedDictionary<int, Element>();
        private readonly List<Action> undoSteps = new List<Action>();
        private int lastId;

        public Document(bool isFamilyDocument = false)
        {
            IsFamilyDocument = isFamilyDocument;
            Create = new Creation.Document(this);
        }

        public bool IsFamilyDocument { get; }

        /// <summary>
        /// Creates family instances in this document.
        /// </summary>
        public Creation.Document Create { get; }

        /// <summary>
        /// Returns null when no element has the id, e.g. after the transaction that added it was
        /// rolled back.
        /// </summary>
        public Element GetElement(ElementId id)
        {
            return id != null && elements.TryGetValue(id.IntegerValue, out Element element) ? element : null;
        }

        internal IEnumerable<Element> Elements => elements.Values;

        internal Transaction OpenTransaction { get; set; }

        internal int UndoCount => undoSteps.Count;

        /// <summary>
        /// Gives the element its id and puts it in the document; every element's constructor does
        /// this.
        /// </summary>
        internal void Add(Element element)
        {
            int id = ++lastId;
            RecordChange(() => elements.Remove(id));
            element.Id = new ElementId(id);
            elements.Add(id, element);
        }

        /// <summary>
        /// Keeps the step that undoes a change. Changes outside a transaction are refused, as in
        /// the host.
        /// </summary>
        internal void RecordChange(Action undo)
        {
            if (OpenTransaction == null)
            {
                throw new InvalidOperationException("The document can only be modified inside an open transaction.");
            }
            undoSteps.Add(undo);
        }

        /// <summary>
        /// Undoes the changes made since the undo list held count steps, newest first.
        /// </summary>
        internal void UndoTo(int count)
        {
            for (int i = undoSteps.Count - 1; i >= count; i--)
            {
                undoSteps[i]();
                undoSteps.RemoveAt(i);
            }
        }
    }
}
