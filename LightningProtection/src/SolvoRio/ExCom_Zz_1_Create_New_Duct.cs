/*
 * Lets the user draw a duct through Revit's Create Similar tool. Execute finds the duct type by a
 * saved name, falling back to the first duct type in the project, and in one transaction creates a
 * very short temporary duct at a saved height above a level. It selects that duct and posts Create
 * Similar, which works from the selected element, then registers an Idling handler. The handler
 * deletes the temporary duct in its own transaction, reading it from TempDuct.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SolvoRio
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]

    public class ExCom_Zz_1_Create_New_Duct : IExternalCommand
    {
        /// <summary>
        /// Holds the duct made in Execute so the Idling handler can delete it.
        /// </summary>
        private Duct TempDuct { get; set; }
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet eSet)
        {
            UIApplication uIApp = commandData.Application;
            UIDocument uiDoc = uIApp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            Autodesk.Revit.ApplicationServices.Application app = uIApp.Application;
            try
            {
                // Its Id is the system type passed to Duct.Create; if the project has none, this
                // is null and creation throws inside the transaction.
                Element fitting = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctSystem).ToArray().FirstOrDefault() as Element;
                DuctType ductType = null;
                try
                {
                    ductType = new FilteredElementCollector(doc).OfClass(typeof(DuctType)).Cast<DuctType>().Where(a => a.Name.Equals(
                                            GlobalParameters.GetSavedTokootvodTypeName(doc))).ToArray().FirstOrDefault();
                }
                catch { }
                // iSSTD marks the fallback case: the first duct type in the project is taken, and
                // the size parameters below are not applied, so the duct keeps that type's own
                // sizes.
                bool iSSTD = ductType == null;
                if (iSSTD)
                {
                    ductType = new FilteredElementCollector(doc).OfClass(typeof(DuctType)).Cast<DuctType>().ToArray().FirstOrDefault();
                }
                // Views without a level give null here, and the first level in the project is
                // used; with no level at all, creation throws.
                Autodesk.Revit.DB.Level level = uiDoc.Document.ActiveView.GenLevel;
                if (level == null)
                {
                    level = new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Level)).ToArray().FirstOrDefault() as Autodesk.Revit.DB.Level;
                }
                using (Transaction tr = new Transaction(doc, "temp duct"))
                {
                    tr.Start();
                    try
                    {
                        double d = 0;
                        try
                        {
                            // The saved value is in millimetres; a failed parse leaves 0, placing
                            // the duct at the level's elevation.
                            double.TryParse(GlobalParameters.GetSavedTokootvodHeightAboveLevel(doc).ToString(), out d);
                            d = d.MMIntoFeet();
                        }
                        catch (Exception eee)
                        {
                            AppMain.LoggerShow(eee.ToString());
                        }
                        // Same Z at both ends and 0.01 apart in Y, giving a tiny horizontal duct
                        // at the origin.
                        TempDuct = Duct.Create(doc, fitting.Id, ductType.Id, level.Id,
                        new XYZ(0, 0, d + level.Elevation), new XYZ(0, 0.01, d + level.Elevation));
                        // The ?. yields null for a missing parameter, so the ?? default is used.
                        double ductWidth = ductType.LookupParameter("ADSK_Размер_Ширина")?.AsDouble() ?? 10.MMIntoFeet();
                        double ductHeight = ductType.LookupParameter("ADSK_Размер_Высота")?.AsDouble() ?? 10.MMIntoFeet();
                        double ductDiameter = ductType.LookupParameter("ADSK_Размер_Диаметр")?.AsDouble() ?? 8.MMIntoFeet();
                        // Thresholds here are 8 mm for width and height and 6 mm for diameter; for
                        // example, a stored width of 5 mm becomes 10 mm, and a diameter of 7 mm is
                        // kept.
                        if (ductWidth < 8.MMIntoFeet())
                        {
                            ductWidth = 10.MMIntoFeet();
                        }
                        if (ductHeight < 8.MMIntoFeet())
                        {
                            ductHeight = 10.MMIntoFeet();
                        }
                        if (ductDiameter < 6.MMIntoFeet())
                        {
                            ductDiameter = 8.MMIntoFeet();
                        }
                        // Only when the saved type was found; ?. skips parameters the duct lacks.
                        if (!iSSTD)
                        {
                            TempDuct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.Set(ductWidth);
                        }
                        if (!iSSTD)
                        {
                            TempDuct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.Set(ductHeight);
                        }
                        if (!iSSTD)
                        {
                            TempDuct.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.Set(ductDiameter);

                        }
                        AppMain.LoggerShow("new temp duct" + TempDuct.Id.IntegerValue.ToString());
                    }
                    catch (Exception ex)
                    {
                        // The error is only logged, and the commit below keeps any partial result.
                        AppMain.LoggerShow(ex.ToString());
                    }
                    tr.Commit();
                }
                if (TempDuct != null)
                {

                    // Create Similar takes its type from the selection, so the temporary duct is
                    // selected before the command is posted.
                    uiDoc.Selection.SetElementIds(new List<ElementId>() { TempDuct.Id });
                    RevitCommandId commandCreateSimilar = RevitCommandId.LookupPostableCommandId(PostableCommand.CreateSimilar);
                    uiDoc.Application.PostCommand(commandCreateSimilar);
                }
                // Registered even when no duct was created; the handler then only unsubscribes.
                uIApp.Idling += Uiapp_Idling;
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
            return Result.Succeeded;
        }
        private void Uiapp_Idling(object sender, IdlingEventArgs e)
        {
            if (sender is UIApplication uiapp)
            {
                // Removing the handler first limits it to one Idling event.
                uiapp.Idling -= Uiapp_Idling;
                if (TempDuct != null)
                {
                    Document doc = uiapp.ActiveUIDocument.Document;
                    using (Transaction tr_del = new Transaction(doc, "del temp duct"))
                    {
                        tr_del.Start();
                        try
                        {
                            // The returned ids cover every deleted element and are logged.
                            var ids = doc.Delete(new List<ElementId>() { TempDuct.Id });
                            if (ids != null)
                            {
                                AppMain.LoggerShow(string.Join(", ", ids));
                            }
                        }
                        catch (Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }
                        // Committed whether or not the delete succeeded.
                        tr_del.Commit();
                    }
                }
            }
        }
    }


}
