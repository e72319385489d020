/*
 * A Revit command that, unless AppMain.Expired is true, opens a single modeless
 * View_ВставкаКомпенсатора window, or re-centres the one already open.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LightningProtection.Views;

namespace LightningProtection
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExCom_05_РасстановкаКомпенсаторов : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet eSet)
        {
            // When Expired is true, nothing opens and success is still returned.
            if (AppMain.Expired()) return Result.Succeeded;
            UIApplication uIApp = commandData.Application;
            UIDocument uiDoc = uIApp.ActiveUIDocument;
            Document docApp = uiDoc.Document;
            // The handle is stored in a static field of the view class before either path, so an
            // already open window also sees the current value.
            View_ВставкаКомпенсатора.REVIT_WINDOW = uIApp.MainWindowHandle;
            // Reuses the single open window instead of creating a duplicate one.
            if (View_ВставкаКомпенсатора.Instance != null)
            {
                View_ВставкаКомпенсатора.Instance.RestorePositionOnScreen();
                return Result.Succeeded;
            }
            View_ВставкаКомпенсатора view_ВставкаКомпенсатора = new View_ВставкаКомпенсатора();
            // Show, unlike ShowDialog, returns at once, so the command finishes while the window
            // stays open.
            view_ВставкаКомпенсатора.Show();
            return Result.Succeeded;
        }
    }
}
