// Working replacement of the DelaunatorSharp library: the Delaunay triangulation of a point set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DelaunatorSharp
{
    public interface IPoint
    {
        double X { get; set; }
        double Y { get; set; }
    }

    public struct Point : IPoint
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public interface ITriangle
    {
        IEnumerable<IPoint> Points { get; }
    }

    public interface IEdge
    {
        IPoint P { get; }
        IPoint Q { get; }
    }

    /// <summary>
    /// The Delaunay triangulation of the points' convex hull (Bowyer–Watson): no point lies inside the circle
    /// through any triangle's corners. A point that repeats an earlier one is left out; collinear points give no triangle.
    /// </summary>
    public class Delaunator
    {
        private readonly List<int[]> triangles = new List<int[]>();

        public Delaunator(IPoint[] points)
        {
            Points = points;
            Triangulate();
        }

        public IPoint[] Points { get; }

        public void ForEachTriangle(Action<ITriangle> callback)
        {
            foreach (int[] t in triangles) callback(new Triangle(t.Select(i => Points[i]).ToArray()));
        }

        /// <summary>Each edge of the triangulation once.</summary>
        public void ForEachTriangleEdge(Action<IEdge> callback)
        {
            var seen = new HashSet<(int, int)>();
            foreach (int[] t in triangles)
                for (int k = 0; k < 3; k++)
                {
                    int p = t[k], q = t[(k + 1) % 3];
                    if (seen.Add((Math.Min(p, q), Math.Max(p, q)))) callback(new Edge(Points[p], Points[q]));
                }
        }

        private void Triangulate()
        {
            int n = Points.Length, ghost = n;
            if (n == 0) return;
            var x = Points.Select(p => p.X).ToArray();
            var y = Points.Select(p => p.Y).ToArray();
            double span = Math.Max(x.Max() - x.Min(), y.Max() - y.Min());
            if (span == 0) return;
            bool Repeats(int i) => Enumerable.Range(0, i).Any(j => Math.Abs(x[j] - x[i]) < 1e-9 * span && Math.Abs(y[j] - y[i]) < 1e-9 * span);
            double Orient(int a, int b, int c) => (x[b] - x[a]) * (y[c] - y[a]) - (y[b] - y[a]) * (x[c] - x[a]);
            // Within this allowance of Orient a point counts as on the line of two others.
            double onLine = 1e-12 * span * span;
            // The first point, the first one apart from it and the first one off their line make the first triangle.
            int a = 0, b = Enumerable.Range(1, n - 1).FirstOrDefault(i => !Repeats(i));
            if (b == 0) return;
            int c = Enumerable.Range(b + 1, n - b - 1).FirstOrDefault(i => Math.Abs(Orient(a, b, i)) > onLine, -1);
            if (c < 0) return;
            if (Orient(a, b, c) < 0) (b, c) = (c, b);
            // Outside the hull stands one point at infinity, the ghost: each triangle (u, v, ghost) closes a hull
            // edge u→v, and its circle is the half-plane left of u→v, outside the hull.
            bool Conflicts(int[] t, int p)
            {
                int k = Array.IndexOf(t, ghost);
                if (k < 0) return InCircle(x, y, t, p);
                int u = t[(k + 1) % 3], v = t[(k + 2) % 3];
                double o = Orient(u, v, p);
                return o > onLine || Math.Abs(o) <= onLine && (x[p] - x[u]) * (x[p] - x[v]) + (y[p] - y[u]) * (y[p] - y[v]) < 0;
            }
            var work = new List<int[]> { new[] { a, b, c }, new[] { b, a, ghost }, new[] { c, b, ghost }, new[] { a, c, ghost } };
            for (int i = 1; i < n; i++)
            {
                if (i == b || i == c || Repeats(i)) continue;
                // The triangles whose circle holds the point leave a hole; its rim joins the point.
                var bad = work.Where(t => Conflicts(t, i)).ToList();
                var edges = bad.SelectMany(t => new[] { (t[0], t[1]), (t[1], t[2]), (t[2], t[0]) }).ToList();
                var inner = new HashSet<(int, int)>(edges);
                work.RemoveAll(bad.Contains);
                foreach (var (p, q) in edges)
                    if (!inner.Contains((q, p))) work.Add(new[] { p, q, i });
            }
            triangles.AddRange(work.Where(t => !t.Contains(ghost)));
        }

        /// <summary>Whether point p lies inside the circle through the corners of the counter-clockwise triangle t.</summary>
        private static bool InCircle(double[] x, double[] y, int[] t, int p)
        {
            double ax = x[t[0]] - x[p], ay = y[t[0]] - y[p], bx = x[t[1]] - x[p], by = y[t[1]] - y[p], cx = x[t[2]] - x[p], cy = y[t[2]] - y[p];
            return (ax * ax + ay * ay) * (bx * cy - cx * by) - (bx * bx + by * by) * (ax * cy - cx * ay) + (cx * cx + cy * cy) * (ax * by - bx * ay) > 0;
        }

        private sealed record Triangle(IEnumerable<IPoint> Points) : ITriangle;

        private sealed record Edge(IPoint P, IPoint Q) : IEdge;
    }
}
