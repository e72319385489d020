// Stand-in for Revit's geometry (Autodesk.Revit.DB): points and vectors, curves, transforms, planes, loops, boxes and solids, computed for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class XYZ
    {
        private const double Tolerance = 1e-9;

        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double this[int index] => index switch { 0 => X, 1 => Y, 2 => Z, _ => throw new ArgumentOutOfRangeException(nameof(index)) };

        public static XYZ Zero { get; } = new XYZ(0, 0, 0);
        public static XYZ BasisX { get; } = new XYZ(1, 0, 0);
        public static XYZ BasisY { get; } = new XYZ(0, 1, 0);
        public static XYZ BasisZ { get; } = new XYZ(0, 0, 1);

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double k) => new XYZ(a.X * k, a.Y * k, a.Z * k);
        public static XYZ operator *(double k, XYZ a) => a * k;
        public static XYZ operator /(XYZ a, double k) => new XYZ(a.X / k, a.Y / k, a.Z / k);

        public XYZ Subtract(XYZ source) => this - source;
        public XYZ Multiply(double value) => this * value;
        public XYZ Negate() => -this;
        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;
        public XYZ CrossProduct(XYZ source) =>
            new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize() { double length = GetLength(); return length < Tolerance ? Zero : this / length; }
        public double DistanceTo(XYZ source) => (this - source).GetLength();

        /// <summary>The angle between the two vectors, from 0 to π.</summary>
        public double AngleTo(XYZ source)
        {
            double lengths = GetLength() * source.GetLength();
            if (lengths < Tolerance) return 0;
            return Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(source) / lengths)));
        }

        public bool IsAlmostEqualTo(XYZ source) =>
            Math.Abs(X - source.X) <= Tolerance && Math.Abs(Y - source.Y) <= Tolerance && Math.Abs(Z - source.Z) <= Tolerance;

        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public abstract partial class GeometryObject { }

    public abstract partial class Curve : GeometryObject
    {
        public bool IsBound { get; protected set; } = true;
        public abstract double Length { get; }
        public abstract XYZ GetEndPoint(int index);
        /// <summary>The point at a parameter: a normalized one runs from 0 at the start to 1 at the end.</summary>
        public abstract XYZ Evaluate(double parameter, bool normalized);
        public abstract Curve CreateReversed();
    }

    public partial class Line : Curve
    {
        private readonly XYZ start;
        private readonly double length;

        private Line(XYZ origin, XYZ direction, double length, bool bound)
        {
            start = origin;
            Direction = direction.Normalize();
            this.length = length;
            IsBound = bound;
        }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            double length = endpoint1.DistanceTo(endpoint2);
            if (length < 1e-9) throw new ArgumentException("The points are too close to make a line.");
            return new Line(endpoint1, endpoint2 - endpoint1, length, true);
        }

        public static Line CreateUnbound(XYZ origin, XYZ direction) => new Line(origin, direction, double.PositiveInfinity, false);

        public XYZ Direction { get; }
        public XYZ Origin => start;
        public override double Length => length;

        public override XYZ GetEndPoint(int index)
        {
            if (!IsBound) throw new InvalidOperationException("An unbound line has no end points.");
            return index == 0 ? start : start + Direction * length;
        }

        public override XYZ Evaluate(double parameter, bool normalized) =>
            start + Direction * (normalized ? parameter * length : parameter);

        public override Curve CreateReversed() =>
            IsBound ? CreateBound(GetEndPoint(1), GetEndPoint(0)) : CreateUnbound(start, -Direction);
    }

    public partial class Arc : Curve
    {
        private readonly XYZ xDirection;
        private readonly XYZ yDirection;
        private readonly double sweep;

        private Arc(XYZ center, double radius, XYZ normal, XYZ xDirection, double sweep)
        {
            Center = center;
            Radius = radius;
            Normal = normal;
            this.xDirection = xDirection;
            yDirection = normal.CrossProduct(xDirection);
            this.sweep = sweep;
        }

        /// <summary>The arc from end0 to end1 that passes through pointOnArc.</summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            XYZ u = pointOnArc - end0, v = end1 - end0, w = u.CrossProduct(v);
            if (w.GetLength() < 1e-9) throw new ArgumentException("The points lie on one line.");
            XYZ center = end0 + (w.CrossProduct(u) * v.DotProduct(v) + v.CrossProduct(w) * u.DotProduct(u)) / (2 * w.DotProduct(w));
            XYZ normal = (pointOnArc - end0).CrossProduct(end1 - pointOnArc).Normalize();
            XYZ x = (end0 - center).Normalize();
            XYZ y = normal.CrossProduct(x);
            XYZ toEnd = end1 - center;
            double sweep = Math.Atan2(toEnd.DotProduct(y), toEnd.DotProduct(x));
            if (sweep <= 0) sweep += 2 * Math.PI;
            return new Arc(center, end0.DistanceTo(center), normal, x, sweep);
        }

        public XYZ Center { get; }
        public double Radius { get; }
        public XYZ Normal { get; }
        public override double Length => Radius * sweep;

        public override XYZ GetEndPoint(int index) => Evaluate(index == 0 ? 0 : 1, true);

        public override XYZ Evaluate(double parameter, bool normalized)
        {
            double angle = normalized ? parameter * sweep : parameter;
            return Center + (xDirection * Math.Cos(angle) + yDirection * Math.Sin(angle)) * Radius;
        }

        public override Curve CreateReversed() => Create(GetEndPoint(1), GetEndPoint(0), Evaluate(0.5, true));
    }

    public partial class Transform
    {
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;

        public static Transform Identity => new Transform();

        /// <summary>The rotation by angle (radians, counter-clockwise seen against the axis) about the axis through origin.</summary>
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            XYZ k = axis.Normalize();
            XYZ Rotate(XYZ v) => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            return new Transform
            {
                BasisX = Rotate(XYZ.BasisX),
                BasisY = Rotate(XYZ.BasisY),
                BasisZ = Rotate(XYZ.BasisZ),
                Origin = origin - Rotate(origin)
            };
        }

        public XYZ OfVector(XYZ vector) => BasisX * vector.X + BasisY * vector.Y + BasisZ * vector.Z;
        public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

        /// <summary>This transform applied after the other one.</summary>
        internal Transform Multiply(Transform right) => new Transform
        {
            Origin = OfPoint(right.Origin),
            BasisX = OfVector(right.BasisX),
            BasisY = OfVector(right.BasisY),
            BasisZ = OfVector(right.BasisZ)
        };
    }

    public partial class Plane
    {
        private Plane(XYZ normal, XYZ origin)
        {
            Normal = normal.Normalize();
            Origin = origin;
        }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new Plane(normal, origin);

        public static Plane CreateByThreePoints(XYZ point1, XYZ point2, XYZ point3)
        {
            XYZ normal = (point2 - point1).CrossProduct(point3 - point1);
            if (normal.GetLength() < 1e-9) throw new ArgumentException("The points lie on one line.");
            return new Plane(normal, point1);
        }

        public XYZ Normal { get; }
        public XYZ Origin { get; }
    }

    public partial class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> curves = new List<Curve>();

        /// <summary>
        /// Curves are added with no check here, whereas Revit's CurveLoop.Append throws when the
        /// curve does not start where the loop's last curve ends.
        /// </summary>
        public void Append(Curve curve) => curves.Add(curve);
        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>The loop as a polygon: each line's start, each arc in 16 steps.</summary>
        internal List<XYZ> Polygon() =>
            curves.SelectMany(c => c is Line ? new[] { c.GetEndPoint(0) } : Enumerable.Range(0, 16).Select(i => c.Evaluate(i / 16.0, true))).ToList();

        /// <summary>Newell's normal of a polygon: its length is twice the area enclosed, its direction the turning sense.</summary>
        internal static XYZ Newell(IList<XYZ> points)
        {
            XYZ sum = XYZ.Zero;
            for (int i = 0; i < points.Count; i++)
                sum += points[i].CrossProduct(points[(i + 1) % points.Count]);
            return sum;
        }

        private XYZ AreaVector() => Newell(Polygon());

        public bool IsCounterclockwise(XYZ normal) => AreaVector().DotProduct(normal) > 0;

        public Plane GetPlane()
        {
            XYZ normal = AreaVector();
            // Only a vanishing area vector is rejected, so a loop that is not flat but encloses
            // area still gets a plane here, whereas Revit's GetPlane throws for a non-planar loop.
            if (normal.GetLength() < 1e-9) throw new InvalidOperationException("The loop is not planar.");
            return Plane.CreateByNormalAndOrigin(normal, curves[0].GetEndPoint(0));
        }
    }

    public partial class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public Transform Transform { get; set; } = Transform.Identity;

        /// <summary>The box around the points.</summary>
        internal static BoundingBoxXYZ Around(ICollection<XYZ> points) => new BoundingBoxXYZ
        {
            Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
            Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z))
        };
    }

    public enum SolidCurveIntersectionMode { CurveSegmentsInside = 0 }

    public partial class SolidCurveIntersectionOptions
    {
        public SolidCurveIntersectionMode ResultType { get; set; } = SolidCurveIntersectionMode.CurveSegmentsInside;
    }

    public partial class SolidCurveIntersection
    {
        private readonly List<Curve> segments;
        internal SolidCurveIntersection(List<Curve> segments) { this.segments = segments; }
        public int SegmentCount => segments.Count;
        public Curve GetCurveSegment(int index) => segments[index];
    }

    /// <summary>A closed solid held as the triangles of its boundary.</summary>
    public partial class Solid : GeometryObject
    {
        internal Solid(List<XYZ[]> triangles) { Triangles = triangles; }
        internal List<XYZ[]> Triangles { get; }

        /// <summary>The box around the solid's corners, in model coordinates.</summary>
        public BoundingBoxXYZ GetBoundingBox() => BoundingBoxXYZ.Around(Triangles.SelectMany(t => t).ToList());

        /// <summary>The parts of a line inside the solid: the boundary crossings split the line.</summary>
        public SolidCurveIntersection IntersectWithCurve(Curve curve, SolidCurveIntersectionOptions options)
        {
            // Only lines are accepted here, whereas Revit's IntersectWithCurve also takes arcs and
            // other curves. The options are never read, so the result is always the inside
            // segments; Revit can also return the outside ones through CurveSegmentsOutside, a
            // mode this stub's enum lacks.
            if (curve is not Line line) throw new ArgumentException("Only lines are supported.");
            XYZ origin = line.IsBound ? line.GetEndPoint(0) : line.Origin;
            var crossings = new List<double>();
            foreach (XYZ[] t in Triangles)
            {
                if (Crossing(origin, line.Direction, t) is not double at) continue;
                if (!crossings.Any(c => Math.Abs(c - at) < 1e-7)) crossings.Add(at);
            }
            crossings.Sort();
            var bounds = new List<double> { double.NegativeInfinity };
            bounds.AddRange(crossings);
            bounds.Add(double.PositiveInfinity);
            double start = line.IsBound ? 0 : double.NegativeInfinity, end = line.IsBound ? line.Length : double.PositiveInfinity;
            var segments = new List<Curve>();
            for (int i = 0; i + 1 < bounds.Count; i++)
            {
                if (i % 2 == 0) continue;
                double from = Math.Max(bounds[i], start), to = Math.Min(bounds[i + 1], end);
                if (to - from > 1e-9 && !double.IsInfinity(from) && !double.IsInfinity(to))
                    segments.Add(Line.CreateBound(origin + line.Direction * from, origin + line.Direction * to));
            }
            return new SolidCurveIntersection(segments);
        }

        /// <summary>Where the line through origin along the unit direction meets the triangle, as the distance from origin.</summary>
        internal static double? Crossing(XYZ origin, XYZ direction, XYZ[] t)
        {
            XYZ e1 = t[1] - t[0], e2 = t[2] - t[0], p = direction.CrossProduct(e2);
            double det = e1.DotProduct(p);
            if (Math.Abs(det) < 1e-12) return null;
            XYZ s = origin - t[0];
            double u = s.DotProduct(p) / det;
            XYZ q = s.CrossProduct(e1);
            double v = direction.DotProduct(q) / det;
            if (u < -1e-9 || v < -1e-9 || u + v > 1 + 1e-9) return null;
            return e2.DotProduct(q) / det;
        }
    }

    public enum SetComparisonResult { Disjoint = 2, Overlap = 4, Subset = 8, Superset = 16, Equal = 64 }

    public partial class IntersectionResult
    {
        internal IntersectionResult(XYZ point) { XYZPoint = point; }
        public XYZ XYZPoint { get; }
    }

    public partial class IntersectionResultArray : IEnumerable<IntersectionResult>
    {
        private readonly List<IntersectionResult> results;
        internal IntersectionResultArray(IEnumerable<XYZ> points) { results = points.Select(p => new IntersectionResult(p)).ToList(); }
        public int Size => results.Count;
        public bool IsEmpty => results.Count == 0;
        public IEnumerator<IntersectionResult> GetEnumerator() => results.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract partial class Curve
    {
        private const double Tolerance = 1e-6;

        /// <summary>
        /// The points where the curves cross: Overlap with the points, or Disjoint. Of collinear lines, one lying within
        /// the other is Subset (this within the other), Superset or Equal; lines that share a part give Overlap with its ends.
        /// </summary>
        public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray? resultArray)
        {
            resultArray = null;
            List<XYZ> points;
            // Only line–line, line–arc and arc–line pairs are handled, and any other pair, such as
            // two arcs, throws NotSupportedException here, whereas Revit's Curve.Intersect
            // compares those as well.
            if (this is Line a && curve is Line b)
            {
                var cross = a.Direction.CrossProduct(b.Direction);
                var w = b.Origin - a.Origin;
                if (cross.GetLength() < Tolerance)
                {
                    if (w.CrossProduct(a.Direction).GetLength() > Tolerance) return SetComparisonResult.Disjoint;
                    var ends = b.IsBound ? new[] { w.DotProduct(a.Direction), (b.GetEndPoint(1) - a.Origin).DotProduct(a.Direction) } : new[] { double.NegativeInfinity, double.PositiveInfinity };
                    double from = ends.Min(), to = ends.Max();
                    if (to < -Tolerance || from > a.Length + Tolerance) return SetComparisonResult.Disjoint;
                    bool bHoldsA = from < Tolerance && to > a.Length - Tolerance, aHoldsB = from > -Tolerance && to < a.Length + Tolerance;
                    if (bHoldsA || aHoldsB) return bHoldsA && aHoldsB ? SetComparisonResult.Equal : bHoldsA ? SetComparisonResult.Subset : SetComparisonResult.Superset;
                    resultArray = new IntersectionResultArray(new[] { Math.Max(from, 0), Math.Min(to, a.Length) }.Distinct().Select(t => a.Evaluate(t, false)));
                    return SetComparisonResult.Overlap;
                }
                double ta = w.CrossProduct(b.Direction).DotProduct(cross) / cross.DotProduct(cross);
                double tb = w.CrossProduct(a.Direction).DotProduct(cross) / cross.DotProduct(cross);
                var point = a.Evaluate(ta, false);
                points = point.DistanceTo(b.Evaluate(tb, false)) < Tolerance && a.Holds(ta) && b.Holds(tb) ? new List<XYZ> { point } : new List<XYZ>();
            }
            else if (this is Line line && curve is Arc arc) points = arc.Crossings(line);
            else if (this is Arc arc2 && curve is Line line2) points = arc2.Crossings(line2);
            else throw new NotSupportedException("The stand-in intersects lines with lines and arcs.");
            if (points.Count == 0) return SetComparisonResult.Disjoint;
            resultArray = new IntersectionResultArray(points);
            return SetComparisonResult.Overlap;
        }
    }

    public partial class Line
    {
        internal bool Holds(double t) => !IsBound || (t > -1e-6 && t < Length + 1e-6);
    }

    public partial class Arc
    {
        /// <summary>The points where the line meets the arc.</summary>
        internal List<XYZ> Crossings(Line line)
        {
            var candidates = new List<double>();
            double across = line.Direction.DotProduct(Normal);
            var fromCenter = line.Origin - Center;
            if (Math.Abs(across) > 1e-9) candidates.Add(-fromCenter.DotProduct(Normal) / across);
            else if (Math.Abs(fromCenter.DotProduct(Normal)) < 1e-6)
            {
                double b = fromCenter.DotProduct(line.Direction), c = fromCenter.DotProduct(fromCenter) - Radius * Radius, disc = b * b - c;
                if (disc >= 0) candidates.AddRange(disc < 1e-12 ? new[] { -b } : new[] { -b - Math.Sqrt(disc), -b + Math.Sqrt(disc) });
            }
            return candidates.Where(line.Holds).Select(t => line.Evaluate(t, false)).Where(p =>
            {
                var v = p - Center;
                if (Math.Abs(v.GetLength() - Radius) > 1e-6) return false;
                double angle = Math.Atan2(v.DotProduct(yDirection), v.DotProduct(xDirection));
                if (angle < -1e-9) angle += 2 * Math.PI;
                return angle <= sweep + 1e-6 / Radius || angle >= 2 * Math.PI - 1e-6 / Radius;
            }).ToList();
        }
    }

    public partial class Line
    {
        /// <summary>The point of the line nearest to the point given.</summary>
        public IntersectionResult Project(XYZ point)
        {
            double t = (point - Origin).DotProduct(Direction);
            return new IntersectionResult(Evaluate(IsBound ? Math.Max(0, Math.Min(Length, t)) : t, false));
        }
    }

    public partial class SolidOptions
    {
        /// <summary>
        /// Both ids are dropped, whereas Revit's SolidOptions keeps them as its MaterialId and
        /// GraphicsStyleId properties.
        /// </summary>
        public SolidOptions(ElementId materialId, ElementId graphicsStyleId) { }
    }

    public static partial class GeometryCreationUtilities
    {
        /// <summary>
        /// The solid through the loops in order: a side face between each curve and the matching curve of the
        /// next loop, and the first and last loops closing it. Each curve counts by its end points.
        /// </summary>
        public static Solid CreateLoftGeometry(IList<CurveLoop> profileLoops, SolidOptions solidOptions)
        {
            // Only each curve's start point is used, so an arc in a profile becomes a straight
            // chord and every face is a flat triangle, whereas Revit lofts through the true
            // curves; solidOptions is never read.
            var rings = profileLoops.Select(l => l.Select(c => c.GetEndPoint(0)).ToList()).ToList();
            if (rings.Count < 2 || rings.Any(r => r.Count < 3 || r.Count != rings[0].Count))
                throw new ArgumentException("The loops must be two or more, with the same number of curves.");
            var triangles = Cap(rings[0]).Concat(Cap(rings[^1])).ToList();
            for (int k = 0; k + 1 < rings.Count; k++)
                for (int i = 0; i < rings[k].Count; i++)
                {
                    int j = (i + 1) % rings[k].Count;
                    triangles.Add(new[] { rings[k][i], rings[k][j], rings[k + 1][j] });
                    triangles.Add(new[] { rings[k][i], rings[k + 1][j], rings[k + 1][i] });
                }
            return new Solid(triangles);
        }

        /// <summary>The triangles of a flat polygon, convex or not (ear clipping).</summary>
        private static IEnumerable<XYZ[]> Cap(List<XYZ> ring)
        {
            XYZ normal = CurveLoop.Newell(ring);
            var left = new List<XYZ>(ring);
            double Turn(XYZ a, XYZ b, XYZ c) => (b - a).CrossProduct(c - b).DotProduct(normal);
            bool Inside(XYZ p, XYZ a, XYZ b, XYZ c) => Turn(a, b, p) > 0 && Turn(b, c, p) > 0 && Turn(c, a, p) > 0;
            while (left.Count > 3)
            {
                int n = left.Count, ear = Enumerable.Range(0, n).FirstOrDefault(i =>
                {
                    XYZ a = left[(i + n - 1) % n], b = left[i], c = left[(i + 1) % n];
                    return Turn(a, b, c) > 0 && !left.Any(p => p != a && p != b && p != c && Inside(p, a, b, c));
                }, 0);
                yield return new[] { left[(ear + n - 1) % n], left[ear], left[(ear + 1) % n] };
                left.RemoveAt(ear);
            }
            yield return left.ToArray();
        }
    }
}
