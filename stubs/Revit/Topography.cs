// Stand-in for Revit's toposurfaces (Autodesk.Revit.DB.Architecture) and for casting rays at an element in a 3D view.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using DelaunatorSharp;

namespace Autodesk.Revit.DB.Architecture
{
    /// <summary>A surface through the points given: the triangles that join them in plan (Delaunay).</summary>
    public partial class TopographySurface : Element
    {
        private readonly List<XYZ> points;
        private TopographySurface(IList<XYZ> points) { this.points = points.ToList(); }

        public static TopographySurface Create(Document document, IList<XYZ> points)
        {
            if (points.Count < 3) throw new ArgumentException("A toposurface needs three points or more.");
            return document.AddCreated(new TopographySurface(points));
        }

        internal IEnumerable<XYZ[]> Triangles()
        {
            var byPlan = points.GroupBy(p => (p.X, p.Y)).ToDictionary(g => g.Key, g => g.First());
            var triangles = new List<XYZ[]>();
            new Delaunator(byPlan.Keys.Select(k => (IPoint)new Point(k.X, k.Y)).ToArray())
                .ForEachTriangle(t => triangles.Add(t.Points.Select(p => byPlan[(p.X, p.Y)]).ToArray()));
            return triangles;
        }
    }
}

namespace Autodesk.Revit.DB
{
    public enum FindReferenceTarget { All = 5 }

    public partial class Reference
    {
        public XYZ? GlobalPoint { get; internal set; }
    }

    public partial class ReferenceWithContext
    {
        private readonly Reference reference;
        internal ReferenceWithContext(Reference reference, double proximity) { this.reference = reference; Proximity = proximity; }
        public double Proximity { get; }
        public Reference GetReference() => reference;
    }

    /// <summary>Casts rays at one element seen in a 3D view; of the stand-in's elements, toposurfaces are hit.</summary>
    public partial class ReferenceIntersector
    {
        private readonly ElementId targetElementId;
        private readonly View3D view;

        public ReferenceIntersector(ElementId targetElementId, FindReferenceTarget targetType, View3D view3d)
        {
            this.targetElementId = targetElementId;
            view = view3d;
        }

        /// <summary>The points where the ray from the origin along the direction meets the element, nearest first.</summary>
        public IList<ReferenceWithContext> Find(XYZ origin, XYZ direction)
        {
            if (view.Document?.GetElement(targetElementId) is not TopographySurface surface) return new List<ReferenceWithContext>();
            var unit = direction.Normalize();
            return surface.Triangles()
                .Select(t => Solid.Crossing(origin, unit, t))
                .Where(at => at >= 0)
                .Select(at => new ReferenceWithContext(new Reference(surface) { GlobalPoint = origin + unit * at!.Value }, at!.Value))
                .OrderBy(r => r.Proximity).ToList();
        }
    }
}
