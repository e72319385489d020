/*
 * Drives the family-loading window against documents registered in Files.Files under a path, which
 * stand in for files on disk. Conductor duct types are copied from the conductors model together
 * with the elbow fitting their routing rule uses, and are then removed again. Families are loaded
 * from the families folder carrying their shared parameters, and loading one twice leaves a single
 * copy. handler_00_delete_parameters removes another tool's shared parameter bound to the project.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using LightningProtection.Handlers;
using LightningProtection.Views;
using RevitAsync;
using Xunit;
using Files = Autodesk.Revit.ApplicationServices.Application;

namespace LightningProtection.Tests
{
    public class LoadingTests
    {
        /// <summary>A family file beside the catalogue: the family with one type.</summary>
        private static FamilySymbol FamilyFile(string name, BuiltInCategory category, string typeName)
        {
            // The document is named after the family, and the path under which it is stored below
            // combines the families folder with the name plus ".rfa".
            var file = new Document(name);
            var family = file.Add(new Family { Name = name, FamilyCategory = Category.GetCategory(file, category) });
            Files.Files[Path.Combine(AppMain.RevitFamiliesFolderPath, name + ".rfa")] = file;
            return file.Add(new FamilySymbol(family) { Name = typeName });
        }

        [Fact]
        public void A_checked_conductor_type_is_copied_from_the_conductors_model_with_its_fittings_and_removed_again()
        {
            var conductors = new Document("Conductors without fittings R25");
            var elbow = FamilyFile("Отвод круглого проводника", BuiltInCategory.OST_DuctFitting, "Стандартный");
            var round = conductors.Add(new DuctType { Name = "Круглый проводник 8 мм", FamilyName = "Воздуховод круглого сечения" });
            Host.Change(conductors, () =>
            {
                round.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set("Veltetec");
                // The elbow rule points at a type in the separate family file, so loading the duct
                // type has to bring that fitting along.
                round.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Elbows, new RoutingPreferenceRule(elbow.Id, ""), 0);
                Duct.Create(conductors, ElementId.InvalidElementId, round.Id, ElementId.InvalidElementId, XYZ.Zero, XYZ.BasisX);
            });
            Files.Files[AppMain.ConductorsRevitFilePath] = conductors;
            var project = new Document();
            // The project already holds a plain duct type of the same family name, and the window
            // is expected to leave it out of the project list.
            project.Add(new DuctType { Name = "Воздуховод", FamilyName = "Воздуховод круглого сечения" });
            Host.Open(project);

            var loading = new View_ЗагрузкаСемействВПроект_DC();
            // The catalogue offers two conductor types, one of which is not present in the
            // conductors document.
            Assert.Equal(new[] { "Круглый проводник 8 мм", "Полоса 40x4" }, loading.ConductorTypeListItemViewModels.Select(c => c.Name));
            loading.ConductorTypeListItemViewModels[0].IsInProject = true;
            loading.LoadDuctTypeIntoDoc();

            DuctType loaded = Assert.Single(loading.DuctTypeListItemViewModelsInDoc).DuctType;
            Assert.Same(project, loaded.Document);
            // The copied rule's part id must resolve in the project, which shows that the fitting
            // was loaded and the rule remapped.
            var fitting = (FamilySymbol)project.GetElement(loaded.RoutingPreferenceManager.GetRule(RoutingPreferenceRuleGroupType.Elbows, 0).MEPPartId)!;
            Assert.Equal(("Отвод круглого проводника", "Стандартный", 1), (fitting.FamilyName, fitting.Name, loaded.RoutingPreferenceManager.GetNumberOfRules(RoutingPreferenceRuleGroupType.Elbows)));
            // A loaded type leaves the catalogue, and deleting it below brings the catalogue back
            // to two entries.
            Assert.Equal(new[] { "Полоса 40x4" }, loading.ConductorTypeListItemViewModels.Select(c => c.Name));

            loading.DuctTypeListItemViewModelsInDoc[0].IsInProject = true;
            loading.DeleteDuctTypesFromDoc();

            Assert.Empty(loading.DuctTypeListItemViewModelsInDoc);
            Assert.Null(project.GetElement(loaded.Id));
            Assert.Equal(2, loading.ConductorTypeListItemViewModels.Count);
        }

        [Fact]
        public async Task A_checked_family_is_loaded_once_with_the_shared_parameters_of_the_file_and_the_foreign_ones_are_deleted()
        {
            var holder = FamilyFile("Держатель проводника плоская кровля", BuiltInCategory.OST_SecurityDevices, "Стандартный");
            var project = new Document();
            var uiapp = Host.Open(project);

            var loading = new View_ЗагрузкаСемействВПроект_DC();
            // Checking and loading the same family twice must still leave exactly one family with
            // one type.
            for (int load = 0; load < 2; load++)
            {
                loading.RevitFamilyListItemViewModels.Single(f => f.Name == holder.FamilyName).IsChecked = true;
                loading.LoadFamiliesIntoDoc();
            }

            Family family = Assert.Single(Host.All<Family>(project));
            var type = (FamilySymbol)project.GetElement(family.GetFamilySymbolIds().Single())!;
            var instance = project.Add(new FamilyInstance(type));
            Assert.Equal(("Держатель проводника плоская кровля", "Стандартный"), (family.Name, type.Name));
            // The family arrives with Id проводника but without Id вида, so which parameters it
            // gets depends on the family.
            Assert.NotNull(instance.get_Parameter(FOP_.Id_проводника.Guid));
            Assert.Null(instance.get_Parameter(FOP_.Id_вида.Guid));
            Assert.NotNull(type.LookupParameter("ADSK_Позиция"));

            // Another tool's parameter, one of those handler_00_delete_parameters names, goes with its values.
            string file = Path.GetTempFileName();
            // Writes a shared-parameter file with one group and one text parameter under a new
            // Guid, in the tab-separated layout that Revit reads.
            File.WriteAllLines(file, new[] { "GROUP\t1\t01 Общие параметры", "PARAM\t" + Guid.NewGuid() + "\tADSK_Размер_Объем\tTEXT\t\t1\t1\t\t1\t0" });
            // The parameter is bound to the security devices category, which makes it appear on
            // the existing holder instance.
            Models.ОбщийПараметр.Загрузить(new List<Models.ОбщийПараметр> { new("ADSK_Размер_Объем") }, file, [BuiltInCategory.OST_SecurityDevices], uiapp, GroupTypeId.Text);
            Assert.NotNull(instance.LookupParameter("ADSK_Размер_Объем"));
            var scopedRevitTask = new RevitTask();
            scopedRevitTask.Register(new handler_00_delete_parameters());
            // The handler is raised with an empty string and must return before the checks below.
            await RevitTask.RunAsync(async _ => await scopedRevitTask.RaiseNew<handler_00_delete_parameters, string, string>(""));

            Assert.Null(instance.LookupParameter("ADSK_Размер_Объем"));
            Assert.DoesNotContain("ADSK_Размер_Объем", Host.All<SharedParameterElement>(project).Select(p => p.Name));
            // Only the other tool's parameter is removed, and the conductor id parameter survives.
            Assert.NotNull(instance.get_Parameter(FOP_.Id_проводника.Guid));
        }
    }
}
