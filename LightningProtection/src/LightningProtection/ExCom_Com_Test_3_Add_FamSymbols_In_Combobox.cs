/*
 * Reads the active document's duct types into an array and returns Succeeded, opening no
 * transaction and changing nothing in the model.
 */
namespace LightningProtection;

using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExCom_Com_Test_3_Add_FamSymbols_In_Combobox : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet)
    {
        //входные параметры
        var app = commandData.Application;
        var rvtApp = app.Application;
        var uidoc = app.ActiveUIDocument;
        var doc = uidoc.Document;

        // OfClass(typeof(DuctType)) yields the duct type elements themselves, not placed ducts.
        var ductElems = new FilteredElementCollector(doc).OfClass(typeof(DuctType)).ToArray();

        IList<DuctType> ductTypes = new List<DuctType>();

        return Result.Succeeded;
    }
}
