/*
 * Displays a message box with the class name as its only effect and reports Succeeded; the
 * document is read but left untouched.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows;

namespace SolvoRio
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]

    public class ExCom_LP_3_RD_2 : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet eSet)
        {
            UIApplication uIApp = commandData.Application;
            Document doc = uIApp.ActiveUIDocument.Document;
            MessageBox.Show("ExCom_LP_3_RD_2");
            return Result.Succeeded;
        }
    }
}
