/*
 * Shows a single modeless window: the Revit main window handle goes into a static field, an
 * existing instance is restored to its screen position, and only when no instance exists is a new
 * one created and shown without blocking Revit.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LightningProtection.Views;

namespace LightningProtection
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExCom_04_РасстановкаДержателей : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet eSet)
        {
            if (AppMain.Expired()) return Result.Succeeded;
            UIApplication uIApp = commandData.Application;
            UIDocument uiDoc = uIApp.ActiveUIDocument;
            Document docApp = uiDoc.Document;
            // Stored before the instance check, so both paths set the handle.
            View_ВставкаДержателей.REVIT_WINDOW = uIApp.MainWindowHandle;
            if (View_ВставкаДержателей.Instance != null)
            {
                View_ВставкаДержателей.Instance.RestorePositionOnScreen();
                return Result.Succeeded;
            }
            View_ВставкаДержателей view_ВставкаДержателей = new View_ВставкаДержателей();
            view_ВставкаДержателей.Show();
            return Result.Succeeded;
        }
    }
}
