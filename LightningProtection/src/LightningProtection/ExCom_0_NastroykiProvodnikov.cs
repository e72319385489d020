using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LightningProtection.Views;

namespace LightningProtection
{
    /// <summary>
    /// Opens the window of the project's default conductor settings; an open one is brought back into view
    /// instead of a second one.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExCom_0_НастройкиПроводников : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet)
        {
            if (AppMain.Expired()) return Result.Succeeded;
            if (View_НастройкаПроводников.Instance != null)
            {
                View_НастройкаПроводников.Instance.RestorePositionOnScreen();
                return Result.Succeeded;
            }
            View_НастройкаПроводников view_НастройкаПроводников = new View_НастройкаПроводников();
            view_НастройкаПроводников.Show();
            return Result.Succeeded;
        }
    }
}
