/*
 * Shows a message box with the command's class name and returns Succeeded without changing the
 * model.
 */
namespace LightningProtection;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExCom_Gr_3_RKZ_1 : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet eSet)
    {
        //входные параметры
        var app = commandData.Application;
        var uidoc = app.ActiveUIDocument;
        var doc = uidoc.Document;

        // The box is modal, so the command returns only after the user closes it.
        System.Windows.MessageBox.Show("ExCom_Gr_3_RKZ_1");

        return Result.Succeeded;
    }
}
