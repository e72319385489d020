/*
 * Opens the View_ЗагрузкаСемействВПроект window, or, when one is already open, activates it, puts
 * it back on screen and shows it again. Unlike the other window commands, it passes no main window
 * handle to the window first.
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
    public class ExCom_0_ЗагрузкаСемейств : IExternalCommand {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet) {
            // After expiry the command returns Succeeded at once and opens nothing.
            if (AppMain.Expired()) return Result.Succeeded;
            //Получение объекта приложения Revit
            UIApplication uiapp = commandData.Application;
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;

            if(LightningProtection.Views.View_ЗагрузкаСемействВПроект.Instance != null) {
                LightningProtection.Views.View_ЗагрузкаСемействВПроект.Instance.Activate();
                LightningProtection.Views.View_ЗагрузкаСемействВПроект.Instance.RestorePositionOnScreen();
                // Calling Show on the existing window makes it visible again if it was hidden
                // rather than closed.
                LightningProtection.Views.View_ЗагрузкаСемействВПроект.Instance.Show();
            } else {
                // A new window is created only while Instance is null.
                var view = new Views.View_ЗагрузкаСемействВПроект();
                view.Show();
            }

            return Result.Succeeded;
        }
    }
}
