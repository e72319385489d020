/*
 * Groups two Revit curves and one XYZ point in a single object.
 */
using Autodesk.Revit.DB;

namespace SolvoRio.Models
{
    public class Vertex2Curves
    {
        public Curve Curve0 { get; set; }
        public Curve Curve1 { get; set; }
        public XYZ Point { get; set; }
    }
}
