/*
 * Checks that the conductor catalogue survives a round trip. A conductors model with one round
 * duct type, a manufacturer value and an elbow routing rule is run through the catalogue-writing
 * command. The written catalogue is copied over the app's conductors file, and the loading
 * window's view model must then list exactly that type. The shipped file is read first and written
 * back in the finally block, so the test leaves it as it found it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using LightningProtection.Views;
using Xunit;

namespace LightningProtection.Tests
{
    public class CatalogueTests
    {
        [Fact]
        public void The_conductor_catalogue_written_from_the_conductors_model_is_what_the_loading_window_lists()
        {
            var conductors = new Document("Conductors without fittings R25");
            var elbowFamily = conductors.Add(new Family { Name = "Отвод круглого проводника", FamilyCategory = Category.GetCategory(conductors, BuiltInCategory.OST_DuctFitting) });
            var elbow = conductors.Add(new FamilySymbol(elbowFamily) { Name = "Стандартный" });
            var round = conductors.Add(new DuctType { Name = "Круглый проводник 10 мм", FamilyName = "Воздуховод круглого сечения" });
            Host.Change(conductors, () =>
            {
                round.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set("Veltetec");
                round.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Elbows, new RoutingPreferenceRule(elbow.Id, ""), 0);
                Duct.Create(conductors, ElementId.InvalidElementId, round.Id, ElementId.InvalidElementId, XYZ.Zero, XYZ.BasisX);
            });
            // The command runs against the conductors model opened as the active document; its
            // output file is what the next block copies in.
            Host.Execute(new ExCom_Com_Test_1_Create_Json_Conducts(), Host.Open(conductors));

            // Read before the copy below overwrites the file; without it the finally block would
            // have nothing to restore.
            string shipped = File.ReadAllText(AppMain.ConductorsJSONFilePath);
            try
            {
                File.Copy("H:\\Veltetec\\Conductors\\conductors.json", AppMain.ConductorsJSONFilePath, true);
                // An empty document is made active before the view model is built, so the one type
                // it lists cannot come from the conductors model and must come from the copied
                // catalogue.
                Host.Open(new Document());
                var listed = Assert.Single(new View_ЗагрузкаСемействВПроект_DC().ConductorTypeListItemViewModels).ConductorType;

                Assert.Equal(("Воздуховод круглого сечения", "Круглый проводник 10 мм"), (listed.FamilyName, listed.Name));
                Assert.Contains(listed.ElementParametersAsString, p => p.ValueAsString == "Veltetec");
                // Preferences store the rule group as an int, hence the cast; Single fails if the
                // elbow group is missing or repeated.
                var elbows = listed.Preferences.Single(p => p.RuleGroupType == (int)RoutingPreferenceRuleGroupType.Elbows).FamilyPlusTypes;
                Assert.Equal(("Отвод круглого проводника", "Стандартный"), (elbows.Single().FamilyName, elbows.Single().TypeName));
            }
            finally
            {
                File.WriteAllText(AppMain.ConductorsJSONFilePath, shipped);
            }
        }
    }
}
