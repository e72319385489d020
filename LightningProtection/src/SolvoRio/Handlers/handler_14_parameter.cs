/*
 * Holds the rotation settings for turning hangers: an angle entered as text and kept in degrees
 * and radians, a flag that reverses its sign, and a flag that chooses a single picked element.
 */
using Autodesk.Revit.DB;

namespace SolvoRio.Handlers
{
    public class handler_14_parameter
    {
        public double AngleDegrees { get; set; }
        public double AngleRadians { get; set; }

        private string angleDegreesString;

        public string AngleDegreesString
        {
            get
            {
                return angleDegreesString;
            }
            set
            {
                angleDegreesString = value;

                // Only a successful parse updates both angles, with radians taken from
                // DegreesToRadians, so unparsable text leaves the last valid angle in place.
                if (double.TryParse(value, out double res))
                {
                    AngleDegrees = res;
                    AngleRadians = AngleDegrees.DegreesToRadians();
                }
            }
        }

        public bool NegativeRotation { get; set; }

        public bool ByOne { get; set; }
    }
}
