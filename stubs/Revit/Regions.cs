// Stand-in for what the contour commands read of a filled region and its view (Autodesk.Revit.DB): section views with
// their crop shape, the region's face and its moves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class ViewSection : View { }

    public partial class View
    {
        /// <summary>The view's crop boundary; the host sets it.</summary>
        public IList<CurveLoop> CropShape { get; set; } = new List<CurveLoop>();

        public ViewCropRegionShapeManager GetCropRegionShapeManager() => new ViewCropRegionShapeManager(this);
    }

    public partial class ViewCropRegionShapeManager
    {
        private readonly View view;
        internal ViewCropRegionShapeManager(View view) { this.view = view; }

        public IList<CurveLoop> GetCropShape() => view.CropShape.ToList();

        /// <summary>The crop of the view's annotations: the stand-in keeps it on the model crop.</summary>
        public CurveLoop? GetAnnotationCropShape() => view.CropShape.FirstOrDefault();
    }

    public partial class FilledRegion
    {
        /// <summary>The region's geometry: a sheet whose one face is the region.</summary>
        public GeometryElement get_Geometry(Options options) =>
            new GeometryElement(new Solid(new List<XYZ[]>()) { Faces = { new PlanarFace(boundaries) } });

        internal void Move(Transform motion)
        {
            var moved = boundaries.Select(loop => loop.Transformed(motion)).ToList();
            boundaries.Clear();
            boundaries.AddRange(moved);
        }
    }

    public partial class Options { }

    public partial class GeometryElement : IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> objects;
        internal GeometryElement(params GeometryObject[] objects) { this.objects = objects.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Solid
    {
        public FaceArray Faces { get; } = new FaceArray();
    }

    public partial class FaceArray : IEnumerable<Face>
    {
        private readonly List<Face> faces = new List<Face>();
        internal void Add(Face face) => faces.Add(face);
        public IEnumerator<Face> GetEnumerator() => faces.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract partial class Face : GeometryObject
    {
        public abstract double Area { get; }
        public abstract SetComparisonResult Intersect(Curve curve);
    }

    /// <summary>A flat face bounded by loops in its plane, the first the outer one.</summary>
    public partial class PlanarFace : Face
    {
        private readonly List<CurveLoop> loops;
        internal PlanarFace(List<CurveLoop> loops) { this.loops = loops; }

        private XYZ Normal => loops[0].GetPlane().Normal;

        public override double Area =>
            loops[0].Area(Normal) - loops.Skip(1).Sum(loop => loop.Area(Normal));

        /// <summary>Overlap where the line crosses the face within its boundary; otherwise Disjoint.</summary>
        public override SetComparisonResult Intersect(Curve curve)
        {
            if (curve is not Line line) throw new NotSupportedException("The stand-in intersects faces with lines.");
            XYZ n = Normal, origin = loops[0].GetPlane().Origin;
            double across = line.Direction.DotProduct(n);
            if (Math.Abs(across) < 1e-9) return SetComparisonResult.Disjoint;
            double t = (origin - line.Origin).DotProduct(n) / across;
            if (!line.Holds(t)) return SetComparisonResult.Disjoint;
            XYZ point = line.Evaluate(t, false);
            // Even-odd rule on a ray in the plane: the boundary edges it crosses.
            XYZ u = (Math.Abs(n.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX).CrossProduct(n).Normalize(), v = n.CrossProduct(u);
            int crossings = 0;
            foreach (var polygon in loops.Select(loop => loop.Polygon()))
                for (int i = 0; i < polygon.Count; i++)
                {
                    XYZ a = polygon[i] - point, b = polygon[(i + 1) % polygon.Count] - point;
                    double av = a.DotProduct(v), bv = b.DotProduct(v);
                    if ((av > 0) == (bv > 0)) continue;
                    if (a.DotProduct(u) + (b.DotProduct(u) - a.DotProduct(u)) * av / (av - bv) > 0) crossings++;
                }
            return crossings % 2 == 1 ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
        }
    }

    public partial class CurveLoop
    {
        internal double Area(XYZ normal) => Math.Abs(AreaVector().DotProduct(normal)) / 2;

        internal CurveLoop Transformed(Transform motion)
        {
            var loop = new CurveLoop();
            foreach (var curve in curves) loop.Append(curve.Transformed(motion));
            return loop;
        }
    }

    public abstract partial class Curve
    {
        internal Curve Transformed(Transform motion) => this switch
        {
            Line line => Line.CreateBound(motion.OfPoint(line.GetEndPoint(0)), motion.OfPoint(line.GetEndPoint(1))),
            _ => Arc.Create(motion.OfPoint(GetEndPoint(0)), motion.OfPoint(GetEndPoint(1)), motion.OfPoint(Evaluate(0.5, true)))
        };
    }
}
