/*
 * Holds two Revit curves, Curve0 and Curve1, and an XYZ point.
 */
using Autodesk.Revit.DB;

namespace LightningProtection.Models
{
    public class Vertex2Curves
    {
        public Curve Curve0 { get; set; }
        public Curve Curve1 { get; set; }
        public XYZ Point { get; set; }
    }
}
