/*
 * Holds a distance, a Revit XYZ point and a separate Z value.
 */
using Autodesk.Revit.DB;

namespace LightningProtection.Models
{
    public class MachtaDistance
    {
        public double Distance { get; set; }
        public XYZ Point { get; set; }
        public double Z { get; set; }
    }
}
