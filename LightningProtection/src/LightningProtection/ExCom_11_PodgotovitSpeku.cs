using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace LightningProtection
{
    /// <summary>
    /// Creates a new schedule of the add-in's conductors and devices: the elements whose
    /// ADSK_Завод-изготовитель is AppMain.VELTETEC, with the ADSK_* fields that
    /// ExCom_11_1_ОбновитьСпеку fills. A field the project lacks is left out.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExCom_11_ПодготовитьСпеку : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet)
        {
            if (AppMain.Expired()) return Result.Succeeded;

            Document doc = commandData.Application.ActiveUIDocument.Document;
            string[] fieldNames = { "ADSK_Наименование", "ADSK_Марка", "ADSK_Код изделия", "ADSK_Завод-изготовитель", "ADSK_Количество" };

            // Each press makes a new schedule, and view names must differ: "Спецификация Veltetec 2" and so on.
            List<string> names = new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Select(e => e.Name).ToList();
            string name = "Спецификация " + AppMain.VELTETEC;
            for (int i = 2; names.Contains(name); i++) name = "Спецификация " + AppMain.VELTETEC + " " + i;

            using (Transaction t = new Transaction(doc, "Сформировать спецификацию"))
            {
                t.Start();
                // Conductors and devices stand in different categories, so the schedule takes them all.
                ViewSchedule schedule = ViewSchedule.CreateSchedule(doc, ElementId.InvalidElementId);
                schedule.Name = name;
                IList<SchedulableField> schedulableFields = schedule.Definition.GetSchedulableFields();
                foreach (string fieldName in fieldNames)
                {
                    SchedulableField schedulableField = schedulableFields.FirstOrDefault(f => f.GetName(doc) == fieldName);
                    if (schedulableField == null)
                    {
                        AppMain.LoggerShow("В проекте нет параметра " + fieldName);
                        continue;
                    }
                    ScheduleField field = schedule.Definition.AddField(schedulableField);
                    if (fieldName == "ADSK_Завод-изготовитель")
                        schedule.Definition.AddFilter(new ScheduleFilter(field.FieldId, ScheduleFilterType.Equal, AppMain.VELTETEC));
                }
                t.Commit();
            }
            return Result.Succeeded;
        }
    }
}
