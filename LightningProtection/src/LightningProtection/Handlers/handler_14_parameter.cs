/*
 * Holds the inputs shared by the rotation handlers: the angle text the user typed, its parsed
 * degree and radian values, and two mode flags. Setting AngleDegreesString is the only path shown
 * that derives the numbers.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.UI.Selection.Event;

using LightningProtection.Filters;

using Newtonsoft.Json.Linq;

using OfficeOpenXml;
using OfficeOpenXml.Style;

using RevitAsync.ExternalEvents;

using ApplicationServices = Autodesk.Revit.ApplicationServices;
using DB = Autodesk.Revit.DB;

namespace LightningProtection.Handlers
{
    public class handler_14_parameter
    {
        private string angleDegreesString;

        public string AngleDegreesString
        {
            get => angleDegreesString;
            set
            {
                angleDegreesString = value;

                double val;
                // TryParse uses the current culture. For text such as "abc", the raw string is
                // stored but both numbers keep their previous values. "90" gives AngleDegrees 90
                // and AngleRadians about 1.5708.
                if (double.TryParse(value, out val))
                {
                    AngleDegrees = val;
                    AngleRadians = AngleDegrees.DegreesToRadians();
                }
            }
        }

        public double AngleDegrees { get; set; }
        public double AngleRadians { get; set; }

        /// <summary>
        /// When true, the handlers take their single-pick path.
        /// </summary>
        public bool ByOne { get; set; }
        public bool NegativeRotation { get; set; } = false;
    }
}
