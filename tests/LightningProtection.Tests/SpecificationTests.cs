/*
 * Checks the three steps of the Veltetec specification against one saved project built by Project.
 * The first step is the ExCom_11_1_ОбновитьСпеку command, which fills the ADSK_* parameters. The
 * second is ExCom_11_ПодготовитьСпеку, which makes a schedule of the filled elements. The third is
 * the View_Сохранить_в_Эксель_DC window, which writes a chosen schedule to an xlsx file. Each test
 * builds its own project and runs the steps in that order, because each step reads what the step
 * before it wrote. Table is the expected result for both the schedule and the sheet.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using LightningProtection.Views;
using OfficeOpenXml;
using Xunit;

namespace LightningProtection.Tests
{
    public class SpecificationTests
    {
        /// <summary>
        /// The order here is the column order checked in the schedule and in the sheet; the first
        /// four hold text and ADSK_Количество holds a number.
        /// </summary>
        private static readonly string[] Fields = { "ADSK_Наименование", "ADSK_Марка", "ADSK_Код изделия", "ADSK_Завод-изготовитель", "ADSK_Количество" };

        /// <summary>The specification of the project below: the headings, then the Veltetec conductors and the holder.</summary>
        private static readonly string[][] Table =
        {
            Fields,
            new[] { "Круглый проводник 8 мм", "RP-8", "VT-8", "Veltetec", 12.5.ToString() },
            new[] { "Круглый проводник 8 мм", "RP-8", "VT-8", "Veltetec", 3.0.ToString() },
            new[] { "Держатель ДП-1", "", "", "Veltetec", "1" },
        };

        /// <summary>
        /// A saved project with two Veltetec conductors (12.5 m and 3 m), one of another maker, a Veltetec holder
        /// and a bus of another maker; each carries the ADSK_* parameters, the Veltetec conductor type its mark.
        /// </summary>
        private static (Document doc, UIApplication uiapp, Duct[] ducts, FamilyInstance[] devices) Project()
        {
            // Each call gets a new temporary folder, so the xlsx written beside one test's project
            // never meets another test's.
            var doc = new Document { PathName = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Проект.rvt") };
            // Every element gets all the ADSK_* parameters, empty, so the commands have somewhere
            // to write and the tests can check that other makers' elements stay empty.
            T WithFields<T>(T element) where T : Element
            {
                foreach (string field in Fields) element.AddParameter(field);
                return element;
            }
            FamilySymbol Symbol(string name, BuiltInCategory category) =>
                doc.Add(new FamilySymbol(doc.Add(new Family { Name = name, FamilyCategory = Category.GetCategory(doc, category) })) { Name = name });
            DuctType veltetec = doc.Add(new DuctType { Name = "Круглый проводник 8 мм" }), other = doc.Add(new DuctType { Name = "Воздуховод" });
            // The mark lives on the conductor type as a parameter with its own GUID; the expected
            // conductor row takes RP-8 from it.
            veltetec.AddParameter("ADSK_Марка", new Guid("56495fa4-6605-422a-87b5-a1c4f195bd90"));
            FamilySymbol holder = Symbol("Держатель", BuiltInCategory.OST_SecurityDevices), bus = Symbol("Шина", BuiltInCategory.OST_ElectricalEquipment);
            Duct[] ducts = null!;
            Host.Change(doc, () =>
            {
                // Only the conductor type and the holder get the manufacturer Veltetec, so the
                // tests expect only their elements to be filled and scheduled.
                foreach (var (type, manufacturer) in new (ElementType, string)[] { (veltetec, "Veltetec"), (other, "Другой"), (holder, "Veltetec"), (bus, "Другой") })
                    type.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(manufacturer);
                veltetec.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME).Set("Круглый проводник 8 мм");
                // The type's comments carry VT-8, which the refresh test expects to find in
                // ADSK_Код изделия.
                veltetec.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set("VT-8");
                veltetec.LookupParameter("ADSK_Марка")!.Set("RP-8");
                // Each duct runs from the origin to its length in feet, so 12500 mm becomes an
                // ADSK_Количество of 12.5 and 3000 mm becomes 3.0.
                ducts = new[] { (veltetec, 12500.0), (veltetec, 3000.0), (other, 5000.0) }
                    .Select(d => WithFields(Duct.Create(doc, ElementId.InvalidElementId, d.Item1.Id, ElementId.InvalidElementId, XYZ.Zero, new XYZ(d.Item2.MMIntoFeet(), 0, 0))))
                    .ToArray();
            });
            // Only the holder gets a name, ДП-1; the bus of the other maker is left bare.
            FamilyInstance[] devices = { WithFields(doc.Add(new FamilyInstance(holder))), WithFields(doc.Add(new FamilyInstance(bus))) };
            Host.Change(doc, () => devices[0].LookupParameter("ADSK_Наименование")!.Set("Держатель ДП-1"));
            return (doc, Host.Open(doc), ducts, devices);
        }

        private static void Run(IExternalCommand command, UIApplication uiapp)
        {
            Assert.Equal(Result.Succeeded, Host.Execute(command, uiapp));
        }

        [Fact]
        public void Refreshing_writes_the_ADSK_values_of_the_Veltetec_conductors_and_devices()
        {
            var (_, uiapp, ducts, devices) = Project();

            // Refreshing is run on its own here, with no schedule made, so only the written
            // parameters are checked.
            Run(new ExCom_11_1_ОбновитьСпеку(), uiapp);

            Assert.Equal(Table[1][..4], Fields[..4].Select(f => ducts[0].LookupParameter(f)!.AsString()));
            // The quantity is the conductor's length in metres, stored as a double.
            Assert.Equal((12.5, 3.0), (ducts[0].LookupParameter("ADSK_Количество")!.AsDouble(), ducts[1].LookupParameter("ADSK_Количество")!.AsDouble()));
            // A device counts as one piece, stored as an integer.
            Assert.Equal(("Veltetec", 1), (devices[0].LookupParameter("ADSK_Завод-изготовитель")!.AsString(), devices[0].LookupParameter("ADSK_Количество")!.AsInteger()));
            // For the other maker's duct and the bus, no field has a value after the refresh.
            Assert.All(new Element[] { ducts[2], devices[1] }, e => Assert.All(Fields, f => Assert.Null(e.LookupParameter(f)!.AsValueString())));
        }

        [Fact]
        public void Forming_the_specification_makes_a_new_schedule_of_the_Veltetec_elements_at_each_press()
        {
            var (doc, uiapp, _, _) = Project();
            Run(new ExCom_11_1_ОбновитьСпеку(), uiapp);

            Run(new ExCom_11_ПодготовитьСпеку(), uiapp);
            // The second press adds a schedule named with " 2" instead of replacing the first one.
            Run(new ExCom_11_ПодготовитьСпеку(), uiapp);

            var schedules = Host.All<ViewSchedule>(doc);
            Assert.Equal(new[] { "Спецификация Veltetec", "Спецификация Veltetec 2" }, schedules.Select(s => s.Name));
            TableSectionData body = schedules[0].GetTableData().GetSectionData(SectionType.Body);
            // The body starts with the headings row, and the two RP-8 conductors stay on separate
            // rows (12.5 and 3) instead of being summed.
            Assert.Equal(Table, Enumerable.Range(0, body.NumberOfRows)
                .Select(row => Enumerable.Range(0, body.NumberOfColumns).Select(column => schedules[0].GetCellText(SectionType.Body, row, column)).ToArray()));
        }

        [Fact]
        public void Saving_writes_the_chosen_specification_into_an_xlsx_beside_the_project()
        {
            var (doc, uiapp, _, _) = Project();
            Run(new ExCom_11_1_ОбновитьСпеку(), uiapp);
            Run(new ExCom_11_ПодготовитьСпеку(), uiapp);

            var window = new View_Сохранить_в_Эксель_DC();
            // The window lists the schedules that exist when it is built.
            Assert.Equal(new[] { "Спецификация Veltetec" }, window.ComboBoxSchedules);
            Run(new ExCom_11_ПодготовитьСпеку(), uiapp);
            // After the second press, SetItemsToComboBox reads the list again: it now has two
            // items, and the first schedule stays selected.
            window.SetItemsToComboBox();
            Assert.Equal((2, "Спецификация Veltetec"), (window.ComboBoxSchedules.Count, window.ComboBoxSelectedSchedule));
            window.Action();

            // The file and its worksheet both take the name of the selected schedule, and the file
            // sits in the project's folder.
            using var package = new ExcelPackage(new FileInfo(Path.Combine(Path.GetDirectoryName(doc.PathName)!, "Спецификация Veltetec.xlsx")));
            ExcelWorksheet sheet = package.Workbook.Worksheets["Спецификация Veltetec"];
            // Sheet rows 1, 3, 4 and 5 must match Table; row 2 is not compared.
            Assert.Equal(Table, new[] { 1, 3, 4, 5 }.Select(row => Enumerable.Range(1, Fields.Length).Select(column => sheet.Cells[row, column].Text).ToArray()));
            // Nothing is written after the holder's row.
            Assert.Equal("", sheet.Cells[6, 1].Text);
        }
    }
}
