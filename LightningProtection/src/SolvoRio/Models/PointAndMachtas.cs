/*
 * Pairs one Revit point with a list of MachtaDistance entries. Each entry holds a distance, a
 * point and a Z value that is stored apart from that point.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace SolvoRio.Models
{
    /// <summary>
    /// Класс - точка и растояния до грозозащитных сеток 
    /// </summary>
    public class PointAndMachtas
    {
        public XYZ Point { get; set; }
        public List<MachtaDistance> MachtaDistances { get; set; }
    }

    public class MachtaDistance
    {
        public double Distance { get; set; }
        public XYZ Point { get; set; }
        public double Z { get; set; }
    }
}
