/*
 * Revit command that creates a short temporary duct at the active view's level, raised by the
 * saved height, using the saved duct type when one matches by name. It then selects that duct and
 * posts Revit's built-in Duct command. The duct is kept in TempDuct so that the Idling handler,
 * subscribed at the end of Execute, can delete it in its own transaction and unsubscribe itself.
 * Failures at each stage are logged and swallowed, and Execute returns Succeeded even when a stage
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
namespace LightningProtection;
[Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
[Autodesk.Revit.Attributes.Regeneration(RegenerationOption.Manual)]
public class ExCom_Zz_1_Create_New_Duct : IExternalCommand
{
    private Duct TempDuct { get; set; }
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet)
    {
        UIApplication uiApp = commandData.Application;
        UIDocument uiDoc = uiApp.ActiveUIDocument;
        Document doc = uiDoc.Document;
        Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;

        try
        {
            // The first element in the duct system category is passed as the system type to
            // Duct.Create; if there is none, creation throws and the inner catch logs it.
            Element ductTypeElement = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctSystem).ToArray()
                .FirstOrDefault();
            DuctType ductType = null;
            try
            {
                // Any failure while reading the saved type name is swallowed and leaves ductType
                // null.
                ductType = new FilteredElementCollector(doc).OfClass(typeof(DuctType)).Cast<DuctType>().ToArray()
                    .Where(a => a.Name.Equals(GlobalParameters.GetSavedTokootvodTypeName(doc))).ToArray().FirstOrDefault();
            }
            catch
            {
            }

            // With no match, the first DuctType in the document is used, and isDefaultType stops
            // the size parameters below from being set.
            bool isDefaultType = ductType == null;
            if (isDefaultType)
                ductType = new FilteredElementCollector(doc).OfClass(typeof(DuctType)).Cast<DuctType>().ToArray()
                    .FirstOrDefault();
            // GenLevel is null for views without an associated level; the first Level in the
            // document is used then.
            Level level = uiDoc.Document.ActiveView.GenLevel;
            if (level == null) level = new FilteredElementCollector(doc).OfClass(typeof(Level)).ToArray().FirstOrDefault() as Level;
            using (Transaction t = new(doc, "temp duct"))
            {
                t.Start();
                try
                {
                    double height = 0;
                    try
                    {
                        // The saved height is in millimetres; if it can't be parsed it stays 0 and
                        // the duct sits at the level's elevation.
                        double.TryParse(GlobalParameters.GetSavedTokootvodHeightAboveLevel(doc).ToString(), out height);
                        height = height.MMIntoFeet();
                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                    }

                    // A 0.01 ft run along +Y from the origin, at level elevation plus height, all
                    // in feet.
                    TempDuct = Duct.Create(doc, ductTypeElement.Id, ductType.Id, level.Id, new XYZ(0, 0, height + level.Elevation), new XYZ(0, 0.01, height + level.Elevation));

                    // Sizes come from the type's ADSK size parameters. A missing parameter falls
                    // back to 10, 10 or 8 mm, and any value under 8, 8 or 6 mm is raised to 10, 10
                    // or 8 mm, so a 5 mm width becomes 10 mm.
                    double widthD = ductType.LookupParameter("ADSK_Размер_Ширина")?.AsDouble() ?? 10.MMIntoFeet();
                    double heightD = ductType.LookupParameter("ADSK_Размер_Высота")?.AsDouble() ?? 10.MMIntoFeet();
                    double diameterD = ductType.LookupParameter("ADSK_Размер_Диаметр")?.AsDouble() ?? 8.MMIntoFeet();
                    if (widthD < 8.MMIntoFeet()) widthD = 10.MMIntoFeet();
                    if (heightD < 8.MMIntoFeet()) heightD = 10.MMIntoFeet();
                    if (diameterD < 6.MMIntoFeet()) diameterD = 8.MMIntoFeet();


                    // The ?. skips any size parameter the new duct does not have.
                    if (!isDefaultType) TempDuct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.Set(widthD); // RBS_CURVE_WIDTH_PARAM
                    if (!isDefaultType) TempDuct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.Set(heightD); // RBS_CURVE_HEIGHT_PARAM
                    if (!isDefaultType) TempDuct.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.Set(diameterD); // RBS_CURVE_DIAMETER_PARAM
                    AppMain.LoggerShow("new temp duct" + TempDuct.Id.GetValue());
                }
                catch (Exception exception)
                {
                    AppMain.LoggerShow(exception.ToString());
                }

                // The transaction is committed even after a logged failure; if Duct.Create itself
                // failed, TempDuct stays null, and the selection, the posted command and the
                // deletion are all skipped.
                t.Commit();
            }

            if (TempDuct != null)
            {
                uiDoc.Selection.SetElementIds(new List<ElementId> { TempDuct.Id });
                // PostCommand only queues the Duct command; it runs after this command returns.
                RevitCommandId revitCommandId = RevitCommandId.LookupPostableCommandId(PostableCommand.Duct);
                uiDoc.Application.PostCommand(
                    revitCommandId);
            }

            uiApp.Idling += Uiapp_Idling;
        }
        catch (Exception exc)
        {
            AppMain.LoggerShow(exc.ToString());
        }

        Result res = Result.Succeeded;
        return res;
    }

    private void Uiapp_Idling(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
    {
        UIApplication uiApp = sender as UIApplication;
        if (uiApp != null)
        {
            // Unsubscribing first means the deletion runs only once per subscription.
            uiApp.Idling -= Uiapp_Idling;

            if (TempDuct != null)
            {
                UIDocument uiDoc = uiApp.ActiveUIDocument;
                Document doc = uiDoc.Document;
                using (Transaction t = new(doc, "del temp duct"))
                {
                    t.Start();
                    try
                    {
                        // Delete returns the ids of every element it removed, and these are
                        // logged.
                        ICollection<ElementId> del = doc.Delete(new List<ElementId> { TempDuct.Id });
                        if (del != null) AppMain.LoggerShow(string.Join(", ", del));
                    }
                    catch (Exception exception)
                    {
                        AppMain.LoggerShow(exception.ToString());
                    }

                    t.Commit();
                }
            }
        }
    }
}
