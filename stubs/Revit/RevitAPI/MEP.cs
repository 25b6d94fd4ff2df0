// Stand-in for Revit's Autodesk.Revit.DB MEP classes: connectors and their sets and managers,
// ducts (MEPCurve) and MEP systems. A system holds the elements that have a connector in it.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
    public enum ConnectorType
    {
        End,
        Curve,
        Physical
    }

    public enum Domain
    {
        DomainHvac
    }

    public enum FlowDirectionType
    {
        In,
        Out
    }

    /// <summary>
    /// A connection point of a duct or family instance. A connector made here belongs to no
    /// element until a ConnectorManager takes it, or a family copies it to its instances.
    /// </summary>
    public class Connector
    {
        public Connector(ConnectorType connectorType, Domain domain, DuctSystemType ductSystemType, FlowDirectionType direction)
        {
            ConnectorType = connectorType;
            Domain = domain;
            DuctSystemType = ductSystemType;
            Direction = direction;
        }

        public ConnectorType ConnectorType { get; }

        public Domain Domain { get; }

        public DuctSystemType DuctSystemType { get; }

        public FlowDirectionType Direction { get; }

        /// <summary>
        /// The direction the flow takes through the connector: the one it was made with.
        /// </summary>
        public FlowDirectionType AssignedFlowDirection => Direction;

        /// <summary>
        /// Null until the connector is added to a system.
        /// </summary>
        public MEPSystem MEPSystem { get; internal set; }
    }

    public class ConnectorSet : IEnumerable
    {
        internal readonly List<Connector> Items = new List<Connector>();

        public void Insert(Connector connector)
        {
            if (!Items.Contains(connector))
            {
                Items.Add(connector);
            }
        }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class ConnectorManager
    {
        private readonly Element owner;

        internal ConnectorManager(Element owner)
        {
            this.owner = owner;
        }

        public ConnectorSet Connectors { get; } = new ConnectorSet();

        /// <summary>
        /// Gives the owner element the connector (a change of the document).
        /// </summary>
        public void Add(Connector connector)
        {
            owner.Document.RecordChange(() => Connectors.Items.Remove(connector));
            Connectors.Insert(connector);
        }
    }

    public class MEPModel
    {
        internal MEPModel(Element owner)
        {
            ConnectorManager = new ConnectorManager(owner);
        }

        public ConnectorManager ConnectorManager { get; }
    }

    /// <summary>
    /// A duct; its length is its RBS_CURVE_LENGTH_PARAM parameter, which the host gives it.
    /// </summary>
    public class MEPCurve : Element
    {
        public MEPCurve(Document document, string name) : base(document, name)
        {
            Category = new Category(BuiltInCategory.OST_DuctCurves);
            ConnectorManager = new ConnectorManager(this);
        }

        public ConnectorManager ConnectorManager { get; }

        /// <summary>
        /// The system of the duct's first connector that is in one.
        /// </summary>
        public MEPSystem MEPSystem => ConnectorManager.Connectors.Items.Select(c => c.MEPSystem).FirstOrDefault(s => s != null);
    }

    public class MEPSystem : Element
    {
        protected MEPSystem(Document document, string name) : base(document, name)
        {
        }

        /// <summary>
        /// The ducts and family instances that have a connector in this system.
        /// </summary>
        public ElementSet Elements
        {
            get
            {
                ElementSet elements = new ElementSet();
                foreach (Element element in Document.Elements.Where(e => ConnectorsOf(e).Any(c => c.MEPSystem == this)))
                {
                    elements.Insert(element);
                }
                return elements;
            }
        }

        public void Add(ConnectorSet connectors)
        {
            foreach (Connector connector in connectors.Items)
            {
                MEPSystem oldSystem = connector.MEPSystem;
                Document.RecordChange(() => connector.MEPSystem = oldSystem);
                connector.MEPSystem = this;
            }
        }

        private static IEnumerable<Connector> ConnectorsOf(Element element)
        {
            ConnectorManager manager = (element as MEPCurve)?.ConnectorManager ?? (element as FamilyInstance)?.MEPModel.ConnectorManager;
            return manager?.Connectors.Items ?? Enumerable.Empty<Connector>();
        }
    }
}
