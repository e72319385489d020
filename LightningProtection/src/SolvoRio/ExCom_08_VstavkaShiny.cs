/*
 * Opens the View_ВставкаШины window, or brings an already open one back on screen, after handing
 * the window Revit's main window handle.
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
    public class ExCom_08_ВставкаШины : IExternalCommand {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet) {
            // While AppMain.Expired() returns true, the command does nothing and still reports
            // Succeeded.
            if(AppMain.Expired()) {
                return Result.Succeeded;
            }
            //Получение объекта приложения Revit
            UIApplication uiapp = commandData.Application;
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            // The handle is set before both branches, so a restored window gets it as well as a
            // new one.
            LightningProtection.Views.View_ВставкаШины.REVIT_WINDOW = uiapp.MainWindowHandle;
            // A non-null Instance stands for an open window; that window is repositioned instead
            // of a second one being created.
            if(LightningProtection.Views.View_ВставкаШины.Instance != null) {
                LightningProtection.Views.View_ВставкаШины.Instance.RestorePositionOnScreen();
            } else {
                var view = new Views.View_ВставкаШины();
                view.Show();
            }
            return Result.Succeeded;
        }
    }
}
