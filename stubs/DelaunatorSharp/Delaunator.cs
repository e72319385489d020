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
    /// The Delaunay triangulation of the points (Bowyer–Watson): no point lies inside the circle through
    /// any triangle's corners. A point that repeats an earlier one is left out; collinear points give no triangle.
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
            int n = Points.Length;
            if (n == 0) return;
            double minX = Points.Min(p => p.X), maxX = Points.Max(p => p.X), minY = Points.Min(p => p.Y), maxY = Points.Max(p => p.Y);
            double span = Math.Max(maxX - minX, maxY - minY), cx = (minX + maxX) / 2, cy = (minY + maxY) / 2;
            if (span == 0) return;
            // The points, then the corners of a triangle, counter-clockwise, that holds them all far inside.
            var x = Points.Select(p => p.X).Concat(new[] { cx - 100 * span, cx + 100 * span, cx }).ToArray();
            var y = Points.Select(p => p.Y).Concat(new[] { cy - 100 * span, cy - 100 * span, cy + 100 * span }).ToArray();
            var work = new List<int[]> { new[] { n, n + 1, n + 2 } };
            for (int i = 0; i < n; i++)
            {
                if (Enumerable.Range(0, i).Any(j => Math.Abs(x[j] - x[i]) < 1e-9 * span && Math.Abs(y[j] - y[i]) < 1e-9 * span)) continue;
                // The triangles whose circle holds the point leave a hole; its rim joins the point.
                var bad = work.Where(t => InCircle(x, y, t, i)).ToList();
                var edges = bad.SelectMany(t => new[] { (t[0], t[1]), (t[1], t[2]), (t[2], t[0]) }).ToList();
                var inner = new HashSet<(int, int)>(edges);
                work.RemoveAll(bad.Contains);
                foreach (var (a, b) in edges)
                    if (!inner.Contains((b, a))) work.Add(new[] { a, b, i });
            }
            triangles.AddRange(work.Where(t => t.All(i => i < n)));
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
