/*
 * Opens the View_РасчетЗаземления window, or returns an already open one to the screen, after
 * passing it Revit's main window handle through its static REVIT_WINDOW.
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
    public class ExCom_10_РасчетСопротивления : IExternalCommand {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet) {
            // An expired add-in ends the command here with Succeeded, before any window is
            // touched.
            if(AppMain.Expired()) {
                return Result.Succeeded;
            }
            //Получение объекта приложения Revit
            UIApplication uiapp = commandData.Application;
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            // Assigned ahead of the Instance check, so both the reused window and a newly made one
            // see the current main window.
            LightningProtection.Views.View_РасчетЗаземления.REVIT_WINDOW = uiapp.MainWindowHandle;
            if(LightningProtection.Views.View_РасчетЗаземления.Instance != null) {
                LightningProtection.Views.View_РасчетЗаземления.Instance.RestorePositionOnScreen();
            } else {
                var view = new Views.View_РасчетЗаземления();
                // Show opens the window without waiting for it to close, so Execute returns while
                // the window stays open.
                view.Show();
            }
            return Result.Succeeded;
        }
    }
}
