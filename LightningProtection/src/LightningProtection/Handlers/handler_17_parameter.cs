using Autodesk.Revit.DB;

namespace LightningProtection.Handlers
{
    /// <summary>
    /// What placing compensators on a conductor needs: the fitting type, the spacing of its connectors
    /// and between fittings (feet), where the spacing starts, and the fitting's axis angles (radians).
    /// </summary>
    public class handler_17_parameter
    {
        public FamilySymbol FamilySymbolFitting { get; set; }
        public double DistanceBtwConnectors { get; set; }
        public double DistanceBtwFittings { get; set; }
        public bool Center { get; set; }
        public bool StartOtherSide { get; set; }
        public double AngleToXAxis { get; set; }
        public double AngleToZAxis { get; set; }
    }
}
