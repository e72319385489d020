/*
 * Revit external command that shows a modal box with its own class name and reports success
 * without changing the model.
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
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    
    public class ExCom_Gr_3_RKZ_2 : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message,
            ElementSet eSet)
        {
            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Document doc = uiDoc.Document;

            // The WPF message box is modal, so Execute returns, and Revit resumes, only after the
            // user closes it.
            MessageBox.Show("ExCom_Gr_3_RKZ_2");

            return Result.Succeeded;
        }
    }
}
