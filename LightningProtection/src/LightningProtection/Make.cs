/*
 * Small factories that build Revit ElementIds from a built-in parameter, an int or a string.
 */
using Autodesk.Revit.DB;
namespace LightningProtection;
public static class Make
{
    public static ElementId ElementId(BuiltInParameter bip)
    {
        ElementId elementId = new((long)bip);

        return elementId;
    }

    public static ElementId ElementId(int idAsInteger)
    {
        ElementId elementId = new((long)idAsInteger);

        return elementId;
    }

    public static ElementId ElementId(string idAsString, out bool ok)
    {
        // ok reports whether the text parsed; on failure result is 0, so an ElementId of 0 comes
        // back and ok must be checked.
        ok = long.TryParse(idAsString, out long result);
        ElementId elementId = new(result);
        return elementId;
    }
}
