/*
 * Holds plain settings with no checks: a category defaulting to generic models, a family name, its
 * symbol and an RMethod.
 */
using Autodesk.Revit.DB;

namespace LightningProtection.Handlers
{
    public class handler_18_parameter
    {

        public BuiltInCategory BuiltInCategory { get; set; } = BuiltInCategory.OST_GenericModel;
        public string FamilyName { get; set; } = "";
        public FamilySymbol FamilySymbol { get; set; }
        public RMethod Method { get; set; }
    }
}
