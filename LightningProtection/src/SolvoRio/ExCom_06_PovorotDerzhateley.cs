/*
 * Brings up one modeless window: Execute hands the Revit main window handle to the view class,
 * then restores the open instance if there is one or else creates and shows a new window. An
 * expired check ends the command first.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LightningProtection.Views;

namespace LightningProtection
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExCom_06_ПоворотДержателей : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet eSet)
        {
            if (AppMain.Expired()) return Result.Succeeded;
            UIApplication uIApp = commandData.Application;
            UIDocument uiDoc = uIApp.ActiveUIDocument;
            Document docApp = uiDoc.Document;
            // Both the restore path and the create path rely on this handle being set first.
            View_ПоворотДержателей.REVIT_WINDOW = uIApp.MainWindowHandle;
            if (View_ПоворотДержателей.Instance != null)
            {
                View_ПоворотДержателей.Instance.RestorePositionOnScreen();
                return Result.Succeeded;
            }
            View_ПоворотДержателей view_ПоворотДержателей = new View_ПоворотДержателей();
            view_ПоворотДержателей.Show();
            return Result.Succeeded;
        }
    }
}
