/*
 * Stores four points as plain X, Y, Z doubles instead of Revit XYZ objects, and uses XYZDouble to
 * convert between the two forms. A PlaneFrame can be built from either form, or left empty and
 * filled later.
 */
using Autodesk.Revit.DB;

namespace SolvoRio.Models
{
    public class PlaneFrame
    {
        public XYZDouble point0 { get; set; }
        public XYZDouble point1 { get; set; }
        public XYZDouble point2 { get; set; }
        public XYZDouble point3 { get; set; }

        public PlaneFrame(XYZDouble point0, XYZDouble point1, XYZDouble point2, XYZDouble point3) 
        {
            this.point0 = point0;
            this.point1 = point1;
            this.point2 = point2;
            this.point3 = point3;
        }

        /// <summary>
        /// Leaves every point null until the properties are set.
        /// </summary>
        public PlaneFrame()
        {

        }

        public PlaneFrame(XYZ point0, XYZ point1, XYZ point2, XYZ point3)
        {
            this.point0 = XYZDouble.GetXYZDouble(point0);
            this.point1 = XYZDouble.GetXYZDouble(point1);
            this.point2 = XYZDouble.GetXYZDouble(point2);
            this.point3 = XYZDouble.GetXYZDouble(point3);
        }
    }

    public class XYZDouble
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        /// <summary>
        /// Copies the three coordinates into a new XYZDouble. GetXYZ does the reverse, so a round
        /// trip gives an XYZ with the same coordinates.
        /// </summary>
        public static XYZDouble GetXYZDouble(XYZ xyz)
        {
            return new XYZDouble() { X = xyz.X, Y = xyz.Y, Z = xyz.Z };
        }

        public XYZ GetXYZ()
        {
            return new XYZ(X, Y, Z);
        }
    }
}
