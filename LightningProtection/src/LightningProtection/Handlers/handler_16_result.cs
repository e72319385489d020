using System.Collections.ObjectModel;
using Autodesk.Revit.DB;

namespace LightningProtection.Handlers
{
    /// <summary>
    /// The types of a compensator family, with the spacing of its two connectors (feet) and the angles
    /// of their axis to X and Z (radians).
    /// </summary>
    public class handler_16_result
    {
        public ObservableCollection<FamilySymbol> FamilySymbols { get; set; }
        public double DistanceBtwConnecors { get; set; }
        public double AngleToXAxis { get; set; }
        public double AngleToZAxis { get; set; }
    }
}
