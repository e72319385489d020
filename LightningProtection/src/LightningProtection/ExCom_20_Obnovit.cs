using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace LightningProtection
{
    /// <summary>
    /// Tells the add-in's version and, when AppMain.Check found a newer one for this Revit, that version and
    /// where to download it.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExCom_20_Обновить : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet)
        {
            if (AppMain.Expired()) return Result.Succeeded;
            string text = "Версия плагина: " + AppMain.CurrentVersionText;
            if (AppMain.IsUpdate)
                text += "\nДоступна новая версия: " + AppMain.NewVersion + "\nСкачать: " + AppMain.DownloadPathNewVersionFile;
            System.Windows.MessageBox.Show(text);
            return Result.Succeeded;
        }
    }
}
