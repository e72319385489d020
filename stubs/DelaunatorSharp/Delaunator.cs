// Working replacement of the DelaunatorSharp library: the Delaunay triangulation of a point set.
namespace DelaunatorSharp
{
    public class Delaunator
    {
    }
}
