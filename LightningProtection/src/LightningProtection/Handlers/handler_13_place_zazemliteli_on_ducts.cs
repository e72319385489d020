/*
 * Input and output shapes for a multi-symbol placement handler. The parameter holds three family
 * symbols and four distance values, each kept both as typed text and as parsed millimetres and
 * feet, plus three flags. The result holds a list of created instances and a status string.
 */
using Autodesk.Revit.DB;

namespace LightningProtection.Handlers;


public class handler_13_parameter
{
    private string elementDistanceMMString;
    private string minimalConductorLenghtMMString;
    private string opuskMMString;
    private string otstupMMString;
    /// <summary>
    /// Three separate symbols, so each kind of placement can use its own family type.
    /// </summary>
    public FamilySymbol FamilySymbolForPloskayaKrovla { get; set; }
    public FamilySymbol FamilySymbolForNaklonnayaKrovla { get; set; }
    public FamilySymbol FamilySymbolForVertikalniiTokovod { get; set; }

    public string ElementDistanceMMString
    {
        get => elementDistanceMMString;
        set
        {
            elementDistanceMMString = value;
            // Same scheme for all four strings. Parsable text updates both the millimetre and feet
            // values, while unparsable text is stored but leaves the previous numbers in place.
            if (double.TryParse(value, out double result))
            {
                ElementDistanceMM = result;
                ElementDistanceFeet = ElementDistanceMM.MMIntoFeet();
            }
        }
    }
    public string MinimalConductorLenghtMMString
    {
        get => minimalConductorLenghtMMString;
        set
        {
            minimalConductorLenghtMMString = value;
            if (double.TryParse(value, out double result))
            {
                MinimalConductorLenghtMM = result;
                MinimalConductorLenghtFeet = MinimalConductorLenghtMM.MMIntoFeet();
            }
        }
    }
    public string OpuskMMString
    {
        get => opuskMMString;
        set
        {
            opuskMMString = value;
            if (double.TryParse(value, out double result))
            {
                OpuskMM = result;
                OpuskFeet = OpuskMM.MMIntoFeet();
            }
        }
    }
    public string OtstupMMString
    {
        get => otstupMMString;
        set
        {
            otstupMMString = value;
            if (double.TryParse(value, out double result))
            {
                OtstupMM = result;
                OtstupFeet = OtstupMM.MMIntoFeet();
            }
        }
    }

    /// <summary>
    /// These stay 0 until parsable text is set, unless they are assigned directly.
    /// </summary>
    public double ElementDistanceMM { get; set; }
    public double ElementDistanceFeet { get; set; }
    public double MinimalConductorLenghtMM { get; set; }
    public double MinimalConductorLenghtFeet { get; set; }
    public double OtstupMM { get; set; }
    public double OtstupFeet { get; set; }
    public double OpuskMM { get; set; }
    public double OpuskFeet { get; set; }
    
    public bool Center { get; set; } = false;
    public bool StartOtherSide { get; set; } = false;
    /// <summary>
    /// Like Center and StartOtherSide, this defaults to false.
    /// </summary>
    public bool AllDucts { get; set; } = false;
}

public class handler_13_result
{
    /// <summary>
    /// Stays null until something assigns a list, so readers must handle null as well as an empty
    /// list.
    /// </summary>
    public List<FamilyInstance>? FamilyInstances { get; set; } = null;
    public string handlerResult { get; set; } = string.Empty;
}
