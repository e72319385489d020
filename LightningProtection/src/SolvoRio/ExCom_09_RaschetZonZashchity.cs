/*
 * Shows a modeless window, reusing an open instance by restoring its position or else creating and
 * showing a new one, after storing Revit's main window handle on the view class. Unlike a plain
 * window launcher, it then calls AppMain.Check with the application on both paths.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LightningProtection.Views;
using System.Windows;

namespace LightningProtection
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExCom_09_РасчетЗонЗащиты : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet eSet)
        {
            // When AppMain.Expired() reports true, neither the window nor AppMain.Check is
            // reached.
            if (AppMain.Expired()) return Result.Succeeded;
            UIApplication uIApp = commandData.Application;
            UIDocument uiDoc = uIApp.ActiveUIDocument;
            Document docApp = uiDoc.Document;
            View_РасчетЗонЗащиты.REVIT_WINDOW = uIApp.MainWindowHandle;
            if (View_РасчетЗонЗащиты.Instance != null)
            {
                View_РасчетЗонЗащиты.Instance.RestorePositionOnScreen();
            }
            else
            {
                View_РасчетЗонЗащиты view_РасчетЗонЗащиты = new View_РасчетЗонЗащиты();
                view_РасчетЗонЗащиты.Show();
            }
            // Runs after the window is shown or restored, whichever branch was taken.
            AppMain.Check(uIApp, "зоны защиты");
            return Result.Succeeded;
        }
    }
}
