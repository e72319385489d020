/*
 * Holds the settings for a handler that places elements: three family types, several distances in
 * millimetres each paired with a value in feet, and three flags. Each distance can be set through
 * a string property. On a successful parse that property updates both the millimetre number and
 * the feet number. On a failed parse it keeps only the text and leaves both numbers as they were.
 * Setting a numeric property directly does not update its partner or the string.
 */
using Autodesk.Revit.DB;

namespace SolvoRio.Handlers
{
    public class handler_13_parameter
    {
        public FamilySymbol FamilySymbolForPloskayaKrovla { get; set; }
        public FamilySymbol FamilySymbolForNaklonnayaKrovla { get; set; }
        public FamilySymbol FamilySymbolForVertikalniiTokovod { get; set; }

        /// <summary>
        /// Each Feet value is derived from its MM partner through MMIntoFeet, but only when the
        /// string setter runs; assigning the MM property directly leaves the Feet value stale.
        /// </summary>
        public double ElementDistanceMM { get; set; }
        public double ElementDistanceFeet { get; set; }
        public double MinimalConductorLenghtMM { get; set; }
        public double MinimalConductorLenghtFeet { get; set; }
        public double OtstupMM { get; set; }
        public double OtstupFeet { get; set; }
        public double OpuskMM { get; set; }
        public double OpuskFeet { get; set; }
        public bool Center { get; set; }
        public bool StartOtherSide { get; set; }
        public bool AllDucts { get; set; }

        /// <summary>
        /// Backing field for the text exactly as entered, even when it does not parse as a number.
        /// </summary>
        private string elementDistanceMMString;

        public string ElementDistanceMMString 
        {
            get
            {
                return elementDistanceMMString;
            }
            set
            {
                elementDistanceMMString = value;

                // double.TryParse uses the current culture and returns false for null or text like
                // "abc", so such input leaves ElementDistanceMM and ElementDistanceFeet unchanged.
                // Input "1500" sets ElementDistanceMM to 1500 and ElementDistanceFeet to its
                // MMIntoFeet conversion.
                if (double.TryParse(value, out double res))
                {
                    ElementDistanceMM = res;
                    ElementDistanceFeet = ElementDistanceMM.MMIntoFeet();
                }
            }
        }

        private string minimalConductorLenghtMMString;

        public string MinimalConductorLenghtMMString
        {
            get
            {
                return minimalConductorLenghtMMString;
            }
            set
            {
                minimalConductorLenghtMMString = value;

                // Same parse rule: unparsable text keeps the previous minimal length in both
                // units.
                if (double.TryParse(value, out double res))
                {
                    MinimalConductorLenghtMM = res;
                    MinimalConductorLenghtFeet = MinimalConductorLenghtMM.MMIntoFeet();
                }
            }
        }

        private string opuskMMString;

        public string OpuskMMString
        {
            get
            {
                return opuskMMString;
            }
            set
            {
                opuskMMString = value;

                // Same parse rule: a failed parse leaves OpuskMM and OpuskFeet untouched.
                if (double.TryParse(value, out double res))
                {
                    OpuskMM = res;
                    OpuskFeet = OpuskMM.MMIntoFeet();
                }
            }
        }

        private string otstupMMString;

        public string OtstupMMString
        {
            get
            {
                return otstupMMString;
            }
            set
            {
                otstupMMString = value;
                
                // Same parse rule: a failed parse leaves OtstupMM and OtstupFeet untouched.
                if (double.TryParse(value, out double res))
                {
                    OtstupMM = res;
                    OtstupFeet = OtstupMM.MMIntoFeet();
                }

            }
        }
    }
}
