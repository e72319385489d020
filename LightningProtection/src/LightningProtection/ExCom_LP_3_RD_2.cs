/*
 * External Revit command that only shows a message box with its own name and returns Succeeded;
 * the application, active document and document it reads are not used further.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
namespace LightningProtection;
[Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
[Autodesk.Revit.Attributes.Regeneration(RegenerationOption.Manual)]
public class ExCom_LP_3_RD_2 : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet)
    {
        UIApplication uiApp = commandData.Application;
        UIDocument uidoc = uiApp.ActiveUIDocument;
        Document doc = uidoc.Document;
        System.Windows.MessageBox.Show("ExCom_LP_3_RD_2");
        return Result.Succeeded;
    }
}
