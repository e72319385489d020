// Stand-in for Revit's placement and MEP model (Autodesk.Revit.DB, .Mechanical, .Creation, .Structure): element locations,
// ducts with a connector at each end, fittings' connectors from their family, the connections between connectors,
// and the placing of family instances.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract partial class Location { }

    public partial class LocationCurve : Location
    {
        private readonly Element owner;
        internal LocationCurve(Element owner, Curve curve) { this.owner = owner; this.curve = curve; }
        private Curve curve;

        /// <summary>The element's path; setting it moves the element, and its connectors with it.</summary>
        public Curve Curve
        {
            get => curve;
            set { owner.Document?.CheckModifiable(); curve = value; }
        }
    }

    public partial class LocationPoint : Location
    {
        private readonly Instance owner;
        internal LocationPoint(Instance owner) { this.owner = owner; }

        /// <summary>Where the instance stands: the origin of its transform.</summary>
        public XYZ Point
        {
            get => owner.Transform.Origin;
            set
            {
                owner.Document?.CheckModifiable();
                owner.Transform = new Transform { Origin = value, BasisX = owner.Transform.BasisX, BasisY = owner.Transform.BasisY, BasisZ = owner.Transform.BasisZ };
            }
        }
    }

    public partial class Element
    {
        internal List<Connector>? connectors;

        public virtual Location? Location { get; internal set; }

        /// <summary>Breaks every connection of the element's connectors, as deleting the element does.</summary>
        internal void DisconnectAll()
        {
            foreach (var connector in connectors ?? Enumerable.Empty<Connector>())
                foreach (var other in connector.Refs.ToList()) connector.DisconnectFrom(other);
        }
    }

    public partial class Instance
    {
        public override Location? Location { get => new LocationPoint(this); internal set { } }
    }

    public partial class FamilyInstance
    {
        public Element? Host { get; internal set; }

        /// <summary>The instance's connectors, made from the ones its family defines, at the instance's position.</summary>
        public MEPModel MEPModel => new MEPModel(this);

        /// <summary>The instance's height above its level (above 0 where it has none); setting it moves the instance.</summary>
        internal double Offset
        {
            get => Transform.Origin.Z - LevelElevation();
            set => ((LocationPoint)Location!).Point = new XYZ(Transform.Origin.X, Transform.Origin.Y, value + LevelElevation());
        }

        private double LevelElevation() => (Document?.GetElement(LevelId) as Level)?.Elevation ?? 0;
    }

    public partial class Family
    {
        /// <summary>The connectors the family defines, each as its frame in the family's coordinates (BasisZ points out of the part).</summary>
        public List<Transform> ConnectorFrames { get; } = new List<Transform>();
    }

    public partial class MEPModel
    {
        private readonly FamilyInstance owner;
        internal MEPModel(FamilyInstance owner) { this.owner = owner; }

        public ConnectorManager? ConnectorManager
        {
            get
            {
                var frames = owner.Symbol.Family.ConnectorFrames;
                if (frames.Count == 0) return null;
                owner.connectors ??= frames.Select(frame => new Connector(owner, () => owner.GetTotalTransform().Multiply(frame))).ToList();
                return new ConnectorManager(owner.connectors);
            }
        }
    }

    public partial class ConnectorManager
    {
        internal ConnectorManager(IEnumerable<Connector> connectors) { Connectors = new ConnectorSet(connectors); }
        public ConnectorSet Connectors { get; }
    }

    public partial class ConnectorSet : IEnumerable
    {
        private readonly List<Connector> connectors;
        internal ConnectorSet(IEnumerable<Connector> connectors) { this.connectors = connectors.ToList(); }
        public IEnumerator GetEnumerator() => connectors.GetEnumerator();
    }

    public partial class Connector
    {
        private readonly System.Func<Transform> frame;
        internal Connector(Element owner, System.Func<Transform> frame) { Owner = owner; this.frame = frame; }

        internal HashSet<Connector> Refs { get; } = new HashSet<Connector>();
        public Element Owner { get; }
        public Transform CoordinateSystem => frame();
        public XYZ Origin => frame().Origin;
        public bool IsConnected => Refs.Count > 0;
        public bool IsConnectedTo(Connector other) => Refs.Contains(other);

        public void ConnectTo(Connector other)
        {
            Owner.Document?.CheckModifiable();
            Refs.Add(other);
            other.Refs.Add(this);
        }

        internal void DisconnectFrom(Connector other)
        {
            Refs.Remove(other);
            other.Refs.Remove(this);
        }
    }

    public partial class Document
    {
        public Autodesk.Revit.Creation.Document Create => new Autodesk.Revit.Creation.Document(this);
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public partial class Duct : Element
    {
        public DuctType? DuctType => Document?.GetElement(TypeId) as DuctType;

        public ConnectorManager ConnectorManager
        {
            get
            {
                connectors ??= new List<Connector> { new Connector(this, () => End(0)), new Connector(this, () => End(1)) };
                return new ConnectorManager(connectors);
            }
        }

        public Level? ReferenceLevel => Document?.GetElement(LevelId) as Level;

        /// <summary>The frame of a curve's end: at the end point, BasisZ pointing away from the curve.</summary>
        private Transform End(int end)
        {
            var curve = ((LocationCurve)Location!).Curve;
            var point = curve.GetEndPoint(end);
            var outward = (end == 0 ? curve.GetEndPoint(0) - curve.GetEndPoint(1) : curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize();
            var side = outward.CrossProduct(XYZ.BasisZ).GetLength() < 1e-9 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(outward).Normalize();
            return new Transform { Origin = point, BasisZ = outward, BasisX = side, BasisY = outward.CrossProduct(side) };
        }

        /// <summary>Draws a duct of the type on the level from start to end.</summary>
        public static Duct Create(Document document, ElementId systemTypeId, ElementId ductTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            if (document.GetElement(ductTypeId) is not Mechanical.DuctType) throw new System.ArgumentException("The duct type does not exist in the document.");
            if (startPoint.DistanceTo(endPoint) < 1e-9) throw new System.ArgumentException("The start and end points coincide.");
            var duct = new Duct { TypeId = ductTypeId, LevelId = levelId, Category = Category.GetCategory(document, BuiltInCategory.OST_DuctCurves) };
            duct.Location = new LocationCurve(duct, Line.CreateBound(startPoint, endPoint));
            return document.AddCreated(duct);
        }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural = 0 }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;

    public partial class Document
    {
        private readonly DB.Document document;
        internal Document(DB.Document document) { this.document = document; }

        /// <summary>Places an instance of the symbol on the level, the point's height measured from the level.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType) =>
            Place(symbol, new Transform { Origin = level == null ? location : location + new XYZ(0, 0, level.Elevation) }, level?.Id, null);

        /// <summary>Places an instance at the point, its X axis along the reference direction, on the host.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, XYZ referenceDirection, Element host, StructuralType structuralType)
        {
            var x = referenceDirection.Normalize();
            var y = XYZ.BasisZ.CrossProduct(x).Normalize();
            return Place(symbol, new Transform { Origin = location, BasisX = x, BasisY = y, BasisZ = x.CrossProduct(y) }, host?.LevelId, host);
        }

        private FamilyInstance Place(FamilySymbol symbol, Transform transform, ElementId? levelId, Element? host)
        {
            if (!symbol.IsActive) throw new System.ArgumentException("The symbol is not active.");
            var instance = symbol is AnnotationSymbolType annotation ? new AnnotationSymbol(annotation) : new FamilyInstance(symbol);
            instance.Transform = transform;
            instance.Host = host;
            if (levelId != null) instance.LevelId = levelId;
            // The instance carries the parameters its family gives its instances (added to the Family).
            foreach (var parameter in symbol.Family.NamedParameters) instance.AddParameter(parameter.Definition.Name, parameter.GUID);
            return document.AddCreated(instance);
        }
    }
}
