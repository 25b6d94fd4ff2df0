// Stand-in for Revit's Autodesk.Revit.DB elements: ids, categories, parameters, locations, levels,
// views, families, family symbols and instances, assemblies. Each element is put in its document
// when it is constructed, inside the document's open transaction.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public ElementId(int id)
        {
            IntegerValue = id;
        }

        public int IntegerValue { get; }

        public override string ToString() => IntegerValue.ToString();

        public bool Equals(ElementId other) => !(other is null) && other.IntegerValue == IntegerValue;

        public override bool Equals(object obj) => Equals(obj as ElementId);

        public override int GetHashCode() => IntegerValue;

        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    /// <summary>
    /// A category's id is the element id holding its BuiltInCategory value.
    /// </summary>
    public class Category
    {
        public Category(BuiltInCategory id)
        {
            Id = new ElementId((int)id);
        }

        public ElementId Id { get; }
    }

    public class Element
    {
        private readonly List<Parameter> parameters = new List<Parameter>();

        protected Element(Document document, string name)
        {
            Document = document;
            Name = name;
            UniqueId = Guid.NewGuid().ToString();
            document.Add(this);
        }

        public Document Document { get; }

        public ElementId Id { get; internal set; }

        public string UniqueId { get; }

        public string Name { get; }

        public Category Category { get; protected set; }

        public Location Location { get; protected set; }

        public ElementId LevelId { get; protected set; } = ElementId.InvalidElementId;

        /// <summary>
        /// Returns null when the element has no such parameter.
        /// </summary>
        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            return parameters.FirstOrDefault(p => p.BuiltInParameter == parameterId && parameterId != BuiltInParameter.INVALID);
        }

        /// <summary>
        /// Finds a parameter by its name (a shared or family parameter); null when there is none.
        /// </summary>
        public Parameter LookupParameter(string name)
        {
            return parameters.FirstOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// Gives the element a parameter without a value. Revit takes an element's parameters from
        /// its family and category; here the host, a test or a family creator defines them.
        /// </summary>
        public Parameter AddParameter(string name, StorageType storageType)
        {
            return AddParameter(new Parameter(this, name, BuiltInParameter.INVALID, storageType));
        }

        public Parameter AddParameter(BuiltInParameter parameterId, StorageType storageType)
        {
            return AddParameter(new Parameter(this, parameterId.ToString(), parameterId, storageType));
        }

        private Parameter AddParameter(Parameter parameter)
        {
            Document.RecordChange(() => parameters.Remove(parameter));
            parameters.Add(parameter);
            return parameter;
        }
    }

    /// <summary>
    /// A value of an element. Lengths are kept in feet and air flows in cubic feet per second (see
    /// UnitUtils); a value of another storage type is refused.
    /// </summary>
    public class Parameter
    {
        private readonly Element element;
        private object value;

        internal Parameter(Element element, string name, BuiltInParameter builtInParameter, StorageType storageType)
        {
            this.element = element;
            Name = name;
            BuiltInParameter = builtInParameter;
            StorageType = storageType;
        }

        public string Name { get; }

        internal BuiltInParameter BuiltInParameter { get; }

        public StorageType StorageType { get; }

        public bool HasValue => value != null;

        public double AsDouble() => value is double d ? d : 0;

        public int AsInteger() => value is int i ? i : 0;

        public bool Set(double newValue) => Set(StorageType.Double, newValue);

        public bool Set(int newValue) => Set(StorageType.Integer, newValue);

        private bool Set(StorageType storageType, object newValue)
        {
            if (storageType != StorageType)
            {
                return false;
            }
            object oldValue = value;
            element.Document.RecordChange(() => value = oldValue);
            value = newValue;
            return true;
        }
    }

    /// <summary>
    /// A point in feet.
    /// </summary>
    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }
    }

    public abstract class Location
    {
    }

    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point)
        {
            Point = point;
        }

        public XYZ Point { get; }
    }

    public class Level : Element
    {
        public Level(Document document, string name) : base(document, name)
        {
        }
    }

    /// <summary>
    /// A view; a plan view is associated with its level, where instances placed in it go.
    /// </summary>
    public class View : Element
    {
        public View(Document document, string name, ViewType viewType, Level genLevel = null) : base(document, name)
        {
            ViewType = viewType;
            GenLevel = genLevel;
        }

        public ViewType ViewType { get; }

        public Level GenLevel { get; }
    }

    /// <summary>
    /// A loaded family. What its definition gives every instance of its types is held here: the
    /// instance parameters (name and storage type) and the connectors, copied to each instance.
    /// </summary>
    public class Family : Element
    {
        public Family(Document document, string name, BuiltInCategory category) : base(document, name)
        {
            Category = new Category(category);
        }

        public IDictionary<string, StorageType> InstanceParameters { get; } = new Dictionary<string, StorageType>();

        public IList<Connector> Connectors { get; } = new List<Connector>();

        public ISet<ElementId> GetFamilySymbolIds()
        {
            return new HashSet<ElementId>(Document.Elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
        }
    }

    /// <summary>
    /// A type of a family; its type parameters are its own.
    /// </summary>
    public class FamilySymbol : Element
    {
        public FamilySymbol(Family family, string name) : base(family.Document, name)
        {
            Family = family;
            Category = family.Category;
        }

        public Family Family { get; }

        public bool IsActive { get; private set; }

        public void Activate()
        {
            if (!IsActive)
            {
                Document.RecordChange(() => IsActive = false);
                IsActive = true;
            }
        }
    }

    /// <summary>
    /// Made by Document.Create or by placing a symbol from the UI document. It has the family's
    /// instance parameters, its connectors, and the offset from its level.
    /// </summary>
    public class FamilyInstance : Element
    {
        internal FamilyInstance(FamilySymbol symbol, XYZ point, Level level) : base(symbol.Document, symbol.Name)
        {
            Category = symbol.Category;
            Location = point != null ? new LocationPoint(point) : null;
            LevelId = level?.Id ?? ElementId.InvalidElementId;
            MEPModel = new MEPModel(this);
            AddParameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM, StorageType.Double).Set(0.0);
            foreach (KeyValuePair<string, StorageType> parameter in symbol.Family.InstanceParameters)
            {
                AddParameter(parameter.Key, parameter.Value);
            }
            foreach (Connector connector in symbol.Family.Connectors)
            {
                MEPModel.ConnectorManager.Add(new Connector(connector.ConnectorType, connector.Domain, connector.DuctSystemType, connector.Direction));
            }
        }

        public MEPModel MEPModel { get; }
    }

    public class AssemblyInstance : Element
    {
        private AssemblyInstance(Document document, ElementId namingCategoryId)
            : base(document, ((BuiltInCategory)namingCategoryId.IntegerValue).ToString())
        {
            Category = new Category((BuiltInCategory)namingCategoryId.IntegerValue);
        }

        /// <summary>
        /// Groups the members; the assembly takes its name and category from the naming category
        /// and keeps no list of them.
        /// </summary>
        public static AssemblyInstance Create(Document document, ICollection<ElementId> memberIds, ElementId namingCategoryId)
        {
            return new AssemblyInstance(document, namingCategoryId);
        }
    }
}
