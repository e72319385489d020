/*
 * Opens one modeless window per session: the Revit main window handle is stored on the view class,
 * an already open window is brought back on screen, and otherwise a new window is shown
 * non-modally. When AppMain.Expired() reports true, nothing happens.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LightningProtection.Views;

namespace LightningProtection
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExCom_03_ВставкаМачты : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet eSet)
        {
            if (AppMain.Expired()) return Result.Succeeded;
            UIApplication uIApp = commandData.Application;
            UIDocument uiDoc = uIApp.ActiveUIDocument;
            Document docApp = uiDoc.Document;
            // The handle is set before either branch, so a reopened window also sees it.
            View_ВставкаМачты.REVIT_WINDOW = uIApp.MainWindowHandle;
            if (View_ВставкаМачты.Instance != null)
            {
                View_ВставкаМачты.Instance.RestorePositionOnScreen();
                return Result.Succeeded;
            }
            View_ВставкаМачты view_ВставкаМачты = new View_ВставкаМачты();
            view_ВставкаМачты.Show();
            return Result.Succeeded;
        }
    }
}
