using Autodesk.Revit.DB;

namespace LightningProtection
{
    /// <summary>A point on a curve with its distance from the curve's first point, by which the points are sorted along it.</summary>
    public class XYZ_DistanceFromFirst
    {
        public XYZ Point { get; set; }
        public double DistanceToFirst { get; set; }
    }
}
