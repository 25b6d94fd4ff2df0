// Stand-in for Revit's Autodesk.Revit.DB element sets, filters and FilteredElementCollector, which
// lists a document's elements, in id order, that pass every filter given to it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementSet : IEnumerable
    {
        private readonly List<Element> elements = new List<Element>();

        public void Insert(Element element)
        {
            if (!elements.Contains(element))
            {
                elements.Add(element);
            }
        }

        public IEnumerator GetEnumerator() => elements.GetEnumerator();
    }

    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    /// <summary>
    /// Passes the elements of the class or of a class derived from it.
    /// </summary>
    public class ElementClassFilter : ElementFilter
    {
        private readonly Type type;

        public ElementClassFilter(Type type)
        {
            this.type = type;
        }

        public override bool PassesFilter(Element element) => type.IsInstanceOfType(element);
    }

    /// <summary>
    /// Reads the document when it is enumerated, so it sees the elements as they are then.
    /// </summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document document;
        private readonly List<ElementFilter> filters = new List<ElementFilter>();

        public FilteredElementCollector(Document document)
        {
            this.document = document;
        }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            filters.Add(filter);
            return this;
        }

        public FilteredElementCollector OfClass(Type type)
        {
            return WherePasses(new ElementClassFilter(type));
        }

        public IList<Element> ToElements() => this.ToList();

        public IEnumerator<Element> GetEnumerator()
        {
            return document.Elements.Where(e => filters.All(f => f.PassesFilter(e))).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
