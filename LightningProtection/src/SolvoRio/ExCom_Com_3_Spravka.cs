/*
 * A manual-transaction Revit command that reads the active document, opens no transaction and
 * returns Succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using GeometryObject = Autodesk.Revit.DB.GeometryObject;
using Newtonsoft.Json;
using System.IO;

namespace LightningProtection {
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(RegenerationOption.Manual)]
    public class ExCom_Com_3_Spravka : IExternalCommand {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet) {
            //Получение объекта приложения Revit
            UIApplication uiapp = commandData.Application;
            // An open document is needed: ActiveUIDocument is null without one, and reading
            // .Document would then throw before any message appears.
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            // Placeholder: shows the command's class name and changes nothing.
            System.Windows.MessageBox.Show("ExCom_Com_3_Spravka");
            return Result.Succeeded;
        }
    }
}
