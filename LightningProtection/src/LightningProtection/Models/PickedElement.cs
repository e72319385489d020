/*
 * Holds a picked Revit element with its long id, an integer Class, an XYZ point and a double H.
 */
using Autodesk.Revit.DB;

namespace LightningProtection.Models
{
    public class PickedElement
    {
        public long Id { get; set; }
        public Element Element { get; set; }
        public int Class { get; set; }
        public XYZ Point { get; set; }
        public double H { get; set; }
    }
}
