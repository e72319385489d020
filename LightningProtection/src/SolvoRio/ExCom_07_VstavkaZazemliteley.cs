/*
 * Opens a modeless window once per session: Execute stores Revit's main window handle on the view
 * class, restores the current instance when it is open, and otherwise creates a new window and
 * shows it without waiting for it to close.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LightningProtection.Views;

namespace LightningProtection
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExCom_07_ВставкаЗаземлителей : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet eSet)
        {
            if (AppMain.Expired()) return Result.Succeeded;
            UIApplication uIApp = commandData.Application;
            UIDocument uiDoc = uIApp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            // Set before the instance check so the handle is current for either branch.
            View_ВставкаЗаземлителей.REVIT_WINDOW = uIApp.MainWindowHandle;
            if (View_ВставкаЗаземлителей.Instance != null)
            {
                View_ВставкаЗаземлителей.Instance.RestorePositionOnScreen();
                return Result.Succeeded;
            }
            View_ВставкаЗаземлителей view_ВставкаЗаземлителей = new View_ВставкаЗаземлителей();
            view_ВставкаЗаземлителей.Show();
            return Result.Succeeded;
        }
    }
}
