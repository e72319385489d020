/*
 * Revit external command that displays its own class name in a modal message box, then returns
 * Succeeded, leaving message and eSet untouched.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using System.Windows;

#region Namespaces
#endregion

namespace LightningProtection
{
    /// <summary>
    /// In manual mode Revit opens no transaction here, so any model edit would have to start its
    /// own.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    
    public class ExCom_Gr_5_FZ : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message,
            ElementSet eSet)
        {
            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Document doc = uiDoc.Document;

            MessageBox.Show("ExCom_Gr_5_FZ");

            return Result.Succeeded;
        }
    }
}
