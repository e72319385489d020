/*
 * Collects every DuctType element in the active document into an array, creates an empty DuctType
 * list, then returns Succeeded. It starts no transaction and changes nothing in the document.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

namespace SolvoRio
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExCom_Com_Test_3_Add_FamSymbols_In_Combobox : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet)
        {
            var ui_app = commandData.Application;
            var app = ui_app.Application;
            var doc = ui_app.ActiveUIDocument.Document;
            // The collector filters by class only, so duct types of every shape are included.
            var airTerms = new FilteredElementCollector(doc)
                .OfClass(typeof(DuctType))
                .ToArray();

            var types = new List<DuctType>();

            return Result.Succeeded;
        }
    }
}
