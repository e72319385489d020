/*
 * Pairs one Revit XYZ point with a list of MachtaDistance entries.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace LightningProtection.Models
{
    public class PointAndMachtas
    {
        public XYZ Point { get; set; }
        public List<MachtaDistance> MachtaDistances { get; set; }
    }
}
