// Stand-in for Revit's API: not Revit. Element collection and filters over a document's elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    /// <summary>
    /// Passes elements of the class or of a class derived from it.
    /// </summary>
    public class ElementClassFilter : ElementFilter
    {
        private readonly Type _type;

        public ElementClassFilter(Type type)
        {
            _type = type;
        }

        /// <summary>
        /// This stub accepts any Type. Revit's ElementClassFilter throws ArgumentException for some
        /// API classes that have no native element class of their own, such as Room, which has to
        /// be collected through SpatialElement instead.
        /// </summary>
        internal override bool Passes(Element element) { return _type.IsInstanceOfType(element); }
    }

    public class ElementLevelFilter : ElementFilter
    {
        private readonly ElementId _levelId;

        public ElementLevelFilter(ElementId levelId)
        {
            _levelId = levelId;
        }

        internal override bool Passes(Element element) { return element.LevelId == _levelId; }
    }

    /// <summary>
    /// Passes an element one of whose points falls inside the solid's box.
    /// </summary>
    public class ElementIntersectsSolidFilter : ElementFilter
    {
        private readonly Solid _solid;

        public ElementIntersectsSolidFilter(Solid solid)
        {
            _solid = solid;
        }

        internal override bool Passes(Element element) { return element.GetModelPoints().Any(_solid.Contains); }
    }

    public class FilteredElementIterator : IEnumerator<Element>
    {
        private readonly IList<Element> _elements;
        private int _index = -1;

        internal FilteredElementIterator(IList<Element> elements)
        {
            _elements = elements;
        }

        public Element Current { get { return _elements[_index]; } }
        object IEnumerator.Current { get { return Current; } }
        public bool MoveNext() { return ++_index < _elements.Count; }
        public void Reset() { _index = -1; }

        public void Dispose()
        {
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _elements;

        public FilteredElementCollector(Document document)
        {
            _elements = document.Elements;
        }

        /// <summary>
        /// The stand-in's views show every element of the document.
        /// </summary>
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
        }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            _elements = _elements.Where(filter.Passes).ToList();
            return this;
        }

        public FilteredElementCollector OfClass(Type type) { return WherePasses(new ElementClassFilter(type)); }

        public FilteredElementCollector WhereElementIsNotElementType()
        {
            _elements = _elements.Where(e => !(e is ElementType)).ToList();
            return this;
        }

        /// <summary>
        /// This stub returns results even when no filter was applied. Revit's collector throws
        /// InvalidOperationException when elements are extracted or iterated before any filter is
        /// applied.
        /// </summary>
        public IList<Element> ToElements() { return _elements.ToList(); }

        public FilteredElementIterator GetElementIterator() { return new FilteredElementIterator(ToElements()); }

        public IEnumerator<Element> GetEnumerator() { return ToElements().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
