/*
 * Starts Revit's Duct drawing tool with a duct type chosen by a name saved in the document.
 * Execute looks up that type, makes it the document's default duct type in its own transaction,
 * then in a second transaction creates a very short temporary duct at a saved height above a level
 * and sizes it from the type's parameters. It then selects that duct, registers an Idling handler
 * and posts the Duct command. The handler later deletes the temporary duct in a third transaction,
 * so TempDuct is the state handed from Execute to the handler.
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

namespace LightningProtection
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]

    public class ExCom_01_ОдиночныйПроводник : IExternalCommand
    {
        /// <summary>
        /// Set in Execute and read by Uiapp_Idling to find the duct to delete; if Duct.Create
        /// throws, nothing is assigned here.
        /// </summary>
        private Duct TempDuct { get; set; }
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet eSet)
        {
            // When AppMain.Expired() reports true, the command ends at once, changes nothing and
            // still reports Succeeded.
            if (AppMain.Expired()) return Result.Succeeded;
            UIApplication uIApp = commandData.Application;
            UIDocument uiDoc = uIApp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            Document docApp = uiDoc.Document;
            try
            {
                // The first element of the duct system category supplies the system type id for
                // Duct.Create; with none in the project this is null and the creation step throws,
                // which the inner catch handles.
                Element fitting = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctSystem).ToArray().FirstOrDefault() as Element;
                DuctType ductType = null;
                try
                {
                    // Any exception from the lookup is swallowed and leaves ductType null, which
                    // leads to the warning dialog below.
                    ductType = new FilteredElementCollector(doc).OfClass(typeof(DuctType)).Cast<DuctType>().Where(a => a.Name.Equals(
                                            GlobalParameters.GetSavedCurrentDuctType_Молниезащита_Name(doc))).ToArray().FirstOrDefault();
                }
                catch { }
                // With no matching type the user is warned and the command returns before any
                // transaction, leaving the model unchanged.
                if (ductType == null)
                {
                    TaskDialog taskDialog = new TaskDialog("Внимание!")
                    {
                        MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                        MainInstruction = "В проекте не обнаружен необходимый для построения тип проводника",
                        MainContent = "Необходимо загрузить тип проводника в проект и установить проводник по умолчанию",
                        CommonButtons = TaskDialogCommonButtons.Close,
                        DefaultButton = TaskDialogResult.Close,
                    };
                    taskDialog.Show();
                    return Result.Succeeded;
                }
                // The null case has already returned, so here iSSTD is false and the three size
                // parameters below are always set.
                bool iSSTD = ductType == null;
                if (ductType != null)
                {
                    AppMain.LoggerShow("current dt name: " + ductType.Name);
                    // This transaction is committed before the duct is created, so the new default
                    // type stays even if creation later fails; a failure here is logged and rolled
                    // back, and the command carries on.
                    using (Transaction trSetDT = new Transaction(doc, "установить тип воздуховода"))
                    {
                        trSetDT.Start();
                        try
                        {
                            doc.SetDefaultElementTypeId(ElementTypeGroup.DuctType, ductType.Id);
                            trSetDT.Commit();
                        }
                        catch (Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                            trSetDT.RollBack();
                        }
                    }
                }
                // GenLevel is null for views not tied to a level, such as 3D views; the first
                // level in the project is used instead, and if there is none the creation step
                // throws.
                Autodesk.Revit.DB.Level level = uiDoc.Document.ActiveView.GenLevel;
                if (level == null)
                {
                    level = new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Level)).ToArray().FirstOrDefault() as Autodesk.Revit.DB.Level;
                }
                using (Transaction tr = new Transaction(doc, "проводник создать"))
                {
                    tr.Start();
                    try
                    {
                        // Saved height in millimetres; if it does not parse, TryParse leaves 0 and
                        // the duct sits at the level's elevation.
                        double d = 0;
                        try
                        {
                            double.TryParse(GlobalParameters.GetSavedDuctHeightAboveLevel(doc).ToString(), out d);
                            d = d.MMIntoFeet();
                        }
                        catch (Exception eee)
                        {
                            AppMain.LoggerShow(eee.ToString());
                        }
                        // Both ends share the same Z and differ by 0.01 in Y, so the duct is a
                        // tiny horizontal segment at the origin; for a saved height of 500, both
                        // points get Z = level elevation plus 500 converted to feet.
                        TempDuct = Duct.Create(doc, fitting.Id, ductType.Id, level.Id,
                        new XYZ(0, 0, d + level.Elevation), new XYZ(0, 0.01, d + level.Elevation));
                        // A missing parameter makes the ?. chain null and the ?? default applies;
                        // a present parameter gives its value in Revit's internal units.
                        double ductWidth = ductType.LookupParameter("ADSK_Размер_Ширина")?.AsDouble() ?? 10.MMIntoFeet();
                        double ductHeight = ductType.LookupParameter("ADSK_Размер_Высота")?.AsDouble() ?? 10.MMIntoFeet();
                        double ductDiameter = ductType.LookupParameter("ADSK_Размер_Диаметр")?.AsDouble() ?? 8.MMIntoFeet();
                        // Values under 1 mm, such as 0 from an unset parameter, are replaced:
                        // width and height become 10 mm and diameter 8 mm.
                        if (ductWidth < 1.MMIntoFeet())
                        {
                            ductWidth = 10.MMIntoFeet();
                        }
                        if (ductHeight < 1.MMIntoFeet())
                        {
                            ductHeight = 10.MMIntoFeet();
                        }
                        if (ductDiameter < 1.MMIntoFeet())
                        {
                            ductDiameter = 8.MMIntoFeet();
                        }
                        if (!iSSTD)
                        {
                            // The ?. skips a parameter the created duct does not have, so a round
                            // duct ignores width and height and a rectangular one ignores the
                            // diameter.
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
                        AppMain.LoggerShow(ex.ToString());
                        AppMain.ShowError(ex.Message);
                    }
                    tr.Commit();
                }
                // The posted command runs only after Execute returns, so the selection and the
                // Idling handler are set up first.
                if (TempDuct != null)
                {

                    uiDoc.Selection.SetElementIds(new List<ElementId>() { TempDuct.Id });
                    uIApp.Idling += Uiapp_Idling;
                    RevitCommandId commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.Duct);
                    uiDoc.Application.PostCommand(commandId);
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
            return Result.Succeeded;
        }
        /// <summary>
        /// Deletes the temporary duct after the posted command has been handed to Revit.
        /// </summary>
        private void Uiapp_Idling(object sender, IdlingEventArgs e)
        {
            if (sender is UIApplication uiapp)
            {
                // Unsubscribing first makes the handler run on a single Idling event.
                uiapp.Idling -= Uiapp_Idling;
                if (TempDuct != null)
                {
                    Document doc = uiapp.ActiveUIDocument.Document;
                    using (Transaction tr_del = new Transaction(doc, "завершить построение проводника"))
                    {
                        tr_del.Start();
                        try
                        {
                            // Delete returns the ids of every element removed, dependents
                            // included, and they are logged.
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
                        // Committed even when the delete failed, in which case nothing was
                        // removed.
                        tr_del.Commit();
                    }
                }
            }
        }

    }


}
