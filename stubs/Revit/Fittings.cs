// Stand-in for the family documents Revit opens for editing (with the connector elements the family defines),
// reference planes and the instances hosted on them, the elbows, tees and crosses that join ducts' connectors with
// the parts their type's routing preferences name, and deleting elements.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
    /// <summary>A connector as the family document defines it: its frame in the family's coordinates.</summary>
    public partial class ConnectorElement : Element
    {
        internal ConnectorElement(Transform frame) { CoordinateSystem = frame; }
        public Transform CoordinateSystem { get; }
        public XYZ Origin => CoordinateSystem.Origin;
        public XYZ Direction => CoordinateSystem.BasisZ;
    }

    public partial class ReferencePlane : Element
    {
        public XYZ BubbleEnd { get; internal set; } = XYZ.Zero;
        public XYZ FreeEnd { get; internal set; } = XYZ.BasisX;
        public XYZ Normal { get; internal set; } = XYZ.BasisZ;
        public Plane GetPlane() => Plane.CreateByNormalAndOrigin(Normal, BubbleEnd);
        public Reference GetReference() => new Reference(this);
    }

    public partial class Document
    {
        /// <summary>Opens the family for editing: a family document holding a connector element for each connector the family defines.</summary>
        public Document EditFamily(Family family)
        {
            if (IsModifiable) throw new InvalidOperationException("A family cannot be edited while a transaction is open.");
            var familyDocument = new Document(family.Name);
            foreach (var frame in family.ConnectorFrames)
                familyDocument.Add(new ConnectorElement(frame) { Category = Category.GetCategory(familyDocument, BuiltInCategory.OST_ConnectorElem) });
            return familyDocument;
        }

        /// <summary>Closes a document opened for editing; it cannot be closed while a transaction is open.</summary>
        public bool Close(bool saveModified)
        {
            if (IsModifiable) throw new InvalidOperationException("A document cannot be closed while a transaction is open.");
            return true;
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            if (elementIds.Any(id => GetElement(id) == null)) throw new ArgumentException("An element does not exist in the document.");
            return elementIds.SelectMany(id => Delete(id)).ToList();
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public partial class Document
    {
        /// <summary>A reference plane through the bubble end and the free end that holds the third point too.</summary>
        public ReferencePlane NewReferencePlane2(XYZ bubbleEnd, XYZ freeEnd, XYZ thirdPnt, View pView) =>
            document.AddCreated(new ReferencePlane { BubbleEnd = bubbleEnd, FreeEnd = freeEnd, Normal = Plane.CreateByThreePoints(bubbleEnd, freeEnd, thirdPnt).Normal });

        /// <summary>Places an instance on the reference plane the reference names, at the point, its X axis along the direction in that plane.</summary>
        public FamilyInstance NewFamilyInstance(Reference reference, XYZ location, XYZ referenceDirection, FamilySymbol symbol)
        {
            var host = document.GetElement(reference.ElementId) as ReferencePlane ?? throw new ArgumentException("The reference is not to a reference plane.");
            var z = host.Normal;
            var x = (referenceDirection - z * referenceDirection.DotProduct(z)).Normalize();
            return Place(symbol, new Transform { Origin = location, BasisX = x, BasisY = z.CrossProduct(x), BasisZ = z }, null, host);
        }

        /// <summary>
        /// Joins two duct ends with the elbow of the first duct's type: set where the ends' axes meet, turned so
        /// that its two connectors face the ends, and connected to them.
        /// </summary>
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2)
        {
            var elbow = Preferred(RoutingPreferenceRuleGroupType.Elbows, connector1) ?? throw new InvalidOperationException("The duct type has no elbow.");
            if (elbow.Family.ConnectorFrames.Count != 2) throw new InvalidOperationException("The elbow has not two connectors.");
            if (!elbow.IsActive) elbow.Activate();
            Transform Frame(XYZ u, XYZ v)
            {
                var w = u.CrossProduct(v).Normalize();
                return new Transform { BasisX = u.Normalize(), BasisY = w.CrossProduct(u.Normalize()), BasisZ = w };
            }
            var from = Frame(elbow.Family.ConnectorFrames[0].BasisZ, elbow.Family.ConnectorFrames[1].BasisZ);
            var to = Frame(-connector1.CoordinateSystem.BasisZ, -connector2.CoordinateSystem.BasisZ);
            XYZ Turn(XYZ e) => to.OfVector(new XYZ(from.BasisX.DotProduct(e), from.BasisY.DotProduct(e), from.BasisZ.DotProduct(e)));
            var instance = Place(elbow, new Transform { Origin = Corner(connector1, connector2), BasisX = Turn(XYZ.BasisX), BasisY = Turn(XYZ.BasisY), BasisZ = Turn(XYZ.BasisZ) },
                connector1.Owner.LevelId, null);
            var ends = instance.MEPModel.ConnectorManager!.Connectors.Cast<Connector>().ToList();
            ends[0].ConnectTo(connector1);
            ends[1].ConnectTo(connector2);
            return instance;
        }

        public FamilyInstance NewTeeFitting(Connector connector1, Connector connector2, Connector connector3) =>
            NewFitting(RoutingPreferenceRuleGroupType.Junctions, connector1, connector2, connector3);

        public FamilyInstance NewCrossFitting(Connector connector1, Connector connector2, Connector connector3, Connector connector4) =>
            NewFitting(RoutingPreferenceRuleGroupType.Crosses, connector1, connector2, connector3, connector4);

        /// <summary>
        /// Places the first part that the first duct's type prefers for the group where the first connector stands, and
        /// connects the connectors to the part's, in order. Revit refuses when a connector is taken or no part fits.
        /// </summary>
        private FamilyInstance NewFitting(RoutingPreferenceRuleGroupType group, params Connector[] connectors)
        {
            document.CheckModifiable();
            if (connectors.Any(c => c.IsConnected)) throw new InvalidOperationException("A connector is already connected.");
            var symbol = Preferred(group, connectors[0]);
            if (symbol == null || symbol.Family.ConnectorFrames.Count < connectors.Length)
                throw new InvalidOperationException("No fitting in the routing preferences fits the connection.");
            if (!symbol.IsActive) symbol.Activate();
            var fitting = Place(symbol, new Transform { Origin = connectors[0].Origin }, connectors[0].Owner.LevelId, null);
            var own = fitting.MEPModel.ConnectorManager!.Connectors.Cast<Connector>().ToList();
            for (int i = 0; i < connectors.Length; i++) connectors[i].ConnectTo(own[i]);
            return fitting;
        }

        /// <summary>The first part the routing preferences of the connector's duct type name for the group.</summary>
        private FamilySymbol? Preferred(RoutingPreferenceRuleGroupType group, Connector connector)
        {
            var preferences = (connector.Owner as Duct)?.DuctType?.RoutingPreferenceManager;
            return preferences == null || preferences.GetNumberOfRules(group) == 0 ? null : document.GetElement(preferences.GetRule(group, 0).MEPPartId) as FamilySymbol;
        }

        /// <summary>The point midway between the nearest points of the two connectors' axes.</summary>
        private static XYZ Corner(Connector connector1, Connector connector2)
        {
            XYZ p = connector1.Origin, q = connector2.Origin, d = connector1.CoordinateSystem.BasisZ, e = connector2.CoordinateSystem.BasisZ, r = p - q;
            double b = d.DotProduct(e), denominator = 1 - b * b;
            if (denominator < 1e-9) return (p + q) / 2;
            double s = (b * e.DotProduct(r) - d.DotProduct(r)) / denominator, t = (e.DotProduct(r) - b * d.DotProduct(r)) / denominator;
            return (p + d * s + q + e * t) / 2;
        }
    }
}
