/*
 * Starts drawing a conductor as a Revit duct of a saved type. Execute looks up the type named by
 * GlobalParameters, makes it the default duct type, creates a tiny temporary duct at the saved
 * height above the view's level and sizes it from the type's ADSK parameters. It then selects that
 * duct, subscribes Uiapp_Idling and posts the built-in Duct command, which Revit runs only after
 * Execute returns. On the next Idling event the handler unsubscribes itself and deletes the
 * temporary duct, which TempDuct carries between the two calls.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System.Collections.Generic;
using System.Linq;
using View = Autodesk.Revit.DB.View;


namespace LightningProtection
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExCom_01_ОдиночныйПроводникЗаземления : IExternalCommand
    {

        /// <summary>
        /// Временный сегмент воздуховода
        /// </summary>
        private Duct TempDuct { get; set; }

        /// <summary>
        /// Главный метод
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet)
        {
            // When AppMain.Expired() returns true, the command ends at once and reports success
            // without making changes.
            if (AppMain.Expired())
                return Result.Succeeded;
            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;
            try
            {

                // The first duct system in the project supplies the system for the new duct. If
                // there is none, complex is null and Duct.Create below throws, which the inner
                // catch logs and shows.
                Element complex = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctSystem).ToArray().FirstOrDefault();

                DuctType currentType = null;
                try
                {
                    // Matches by exact name against the name saved in the project. Any exception
                    // from the lookup is swallowed, which leaves currentType null.
                    currentType = new FilteredElementCollector(doc)
                       .OfClass(typeof(DuctType))
                       .Cast<DuctType>()
                       .Where(a => a.Name.Equals(GlobalParameters.GetSavedCurrentDuctType_Заземление_Name(doc)))
                       .ToArray()
                       .FirstOrDefault();
                }
                catch
                { }
                // Without a matching type nothing is built: a warning is shown and the command
                // still returns Succeeded.
                if (currentType == null)
                {
                    TaskDialog td = new TaskDialog("Внимание!")
                    {
                        MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                        MainInstruction = "В проекте не обнаружен необходимый для построения тип проводника",
                        MainContent = "Необходимо загрузить тип проводника в проект и установить проводник по умолчанию",
                        CommonButtons = TaskDialogCommonButtons.Close,
                        DefaultButton = TaskDialogResult.Close
                    };
                    TaskDialogResult tdResult = td.Show();
                    return Result.Succeeded;
                }

                bool first = currentType == null;

                if (currentType != null)
                {
                    AppMain.LoggerShow("current dt name: " + currentType.Name);
                    using (Transaction t = new Transaction(doc, "установить тип воздуховода"))
                    {
                        t.Start();
                        try
                        {
                            // Makes the found type the project's default duct type. A failure is
                            // logged and only this transaction is rolled back, so building
                            // continues.
                            doc.SetDefaultElementTypeId(ElementTypeGroup.DuctType, currentType.Id);
                            t.Commit();
                        }
                        catch (System.Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                            t.RollBack();
                        }

                    }

                }
                // GenLevel is null for views not tied to a level, such as 3D views. In that case
                // the first Level the collector returns is used, and if the project has none,
                // currentLevel.Id throws below.
                Level currentLevel = uiDoc.Document.ActiveView.GenLevel;
                if (currentLevel == null)
                {
                    currentLevel = new FilteredElementCollector(doc).OfClass(typeof(Level)).ToArray().FirstOrDefault() as Level;
                }
                using (Transaction t1 = new Transaction(doc, "проводник создать"))
                {
                    t1.Start();
                    try
                    {
                        double heightInPrj = 0;
                        try
                        {
                            // The saved height is in millimetres and is converted to feet, Revit's
                            // internal unit; for example 3000 mm becomes about 9.84 ft. A value
                            // that fails to parse gives 0, which places the duct at the level
                            // itself.
                            double.TryParse(GlobalParameters.GetSavedDuctHeightAboveLevel(doc).ToString(), out heightInPrj);
                            heightInPrj = heightInPrj.MMIntoFeet();
                        }
                        catch (System.Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }

                        // Creates a duct 0.01 ft long along Y above the origin, at the level's
                        // elevation plus the saved height. It exists only to be selected and then
                        // deleted in Uiapp_Idling.
                        TempDuct = Duct.Create(doc, complex.Id, currentType.Id, currentLevel.Id,
                           new XYZ(0, 0, heightInPrj + currentLevel.Elevation),
                           new XYZ(0, 0.01, heightInPrj + currentLevel.Elevation));
                        // A missing type parameter gives the fallback size. Any value under 1 mm
                        // is replaced by 10 mm for width and height and 8 mm for diameter.
                        double width = currentType.LookupParameter("ADSK_Размер_Ширина")?.AsDouble() ?? 10.MMIntoFeet();
                        double height = currentType.LookupParameter("ADSK_Размер_Высота")?.AsDouble() ?? 10.MMIntoFeet();
                        double diameter = currentType.LookupParameter("ADSK_Размер_Диаметр")?.AsDouble() ?? 8.MMIntoFeet();

                        if (width < 1.MMIntoFeet())
                            width = 10.MMIntoFeet();
                        if (height < 1.MMIntoFeet())
                            height = 10.MMIntoFeet();
                        if (diameter < 1.MMIntoFeet())
                            diameter = 8.MMIntoFeet();

                        // The null-conditional calls skip any size parameter the created duct does
                        // not have.
                        if (!first)
                            TempDuct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.Set(width);
                        if (!first)
                            TempDuct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.Set(height);
                        if (!first)
                            TempDuct.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.Set(diameter);
                        AppMain.LoggerShow("new temp duct" + TempDuct.Id.IntegerValue.ToString());

                    }
                    catch (System.Exception ex)
                    {

                        AppMain.LoggerShow(ex.ToString());
                        AppMain.ShowError(ex.Message);
                    }
                    // Commit runs even after an exception in the block, so whatever was created
                    // before the failure stays in the model.
                    t1.Commit();
                }
                //воздуховод для дальнейшего удаления
                if (TempDuct != null)
                {
                    // The temporary duct is selected, the Idling handler is subscribed and the
                    // Duct command is posted. PostCommand only queues the command, so it starts
                    // after Execute returns.
                    uiDoc.Selection.SetElementIds(new List<ElementId>() { TempDuct.Id });
                    uiApp.Idling += Uiapp_Idling;
                    RevitCommandId commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.Duct);
                    uiDoc.Application.PostCommand(commandId); //PostCommand выполняют асинхронно, т.е. после метода Execute
                }
            }
            catch (System.Exception ex)
            {
                // Any other failure is only logged, and the command still reports Succeeded.
                AppMain.LoggerShow(ex.ToString());
            }

            return Result.Succeeded;
        }
        /// <summary>
        /// Удаление временного воздуховода
        /// </summary>
        private void Uiapp_Idling(object sender, IdlingEventArgs e)
        {
            if (sender is UIApplication uiApp)
            {
                // Unsubscribing first makes the handler act on a single Idling event only.
                uiApp.Idling -= Uiapp_Idling;
                if (TempDuct != null)
                {
                    // The duct is deleted from whichever document is active when Idling fires.
                    Document doc = uiApp.ActiveUIDocument.Document;

                    using (Transaction transaction = new Transaction(doc, "завершить построение проводника"))
                    {
                        transaction.Start();
                        try
                        {
                            // Delete returns the ids of all removed elements, including
                            // dependents, and these are logged. An exception is logged and the
                            // transaction is still committed.
                            ICollection<ElementId> deletedIds = doc.Delete(new List<ElementId>() { TempDuct.Id });
                            if (deletedIds != null)
                            {
                                AppMain.LoggerShow(string.Join(", ", deletedIds));
                            }
                        }
                        catch (System.Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }
                        transaction.Commit();
                    }
                }
            }
        }
    }
}
