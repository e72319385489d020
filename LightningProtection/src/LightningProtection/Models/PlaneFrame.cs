/*
 * Stores four points as plain X/Y/Z doubles instead of Revit XYZ objects, converting both ways.
 * PlaneFrame can be built from either four XYZDouble values or four XYZ values, and
 * XYZDouble.GetXYZ turns a stored point back into a new XYZ.
 */
using Autodesk.Revit.DB;
using System.Xaml;

namespace LightningProtection.Models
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
        /// Leaves all four points null until they are set through the properties.
        /// </summary>
        public PlaneFrame()
        {

        }
        /// <summary>
        /// Copies each Revit point into a new XYZDouble, so the frame keeps only coordinate values
        /// and holds no reference to the XYZ objects.
        /// </summary>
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
        /// Copies X, Y and Z from the given XYZ into a new instance.
        /// </summary>
        public static XYZDouble GetXYZDouble(XYZ xyz)
        {
            XYZDouble XYZd = new XYZDouble();
            XYZd.X = xyz.X;
            XYZd.Y = xyz.Y;
            XYZd.Z = xyz.Z;
            return XYZd;
        }

        public XYZ GetXYZ() 
        {
            // Builds a new XYZ from the stored coordinates each time it is called.
            return new XYZ(X, Y, Z);
        }
    }
}
