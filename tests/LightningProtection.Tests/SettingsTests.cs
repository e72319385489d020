/*
 * Builds a document with four duct types, opens it in the test host and drives the conductor
 * settings view-model. It checks the types offered and the starting values shown and held in the
 * document. It then sets new choices, saves them with SetDefaultDuctTypeAndParameters, and reads
 * them back both from the document's global parameters and from a second view-model.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using LightningProtection.Views;
using Xunit;

namespace LightningProtection.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void The_settings_window_lists_the_Veltetec_types_and_saves_the_choices_into_the_document()
        {
            var doc = new Document();
            // The manufacturers test the filter: "Veltetec" and "ООО Veltetec" are expected to be
            // listed, while "Другой" is not.
            foreach (var (name, manufacturer) in new[] { ("Круглый проводник 8 мм", "Veltetec"), ("Полоса 40x4", "ООО Veltetec"), ("Воздуховод", "Другой") })
            {
                var ductType = doc.Add(new DuctType { Name = name });
                // Host.Change wraps the Set in a transaction, which Revit requires for changes to
                // the model.
                Host.Change(doc, () => ductType.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(manufacturer));
            }
            // A type with no manufacturer set is also expected to be left out of both lists.
            doc.Add(new DuctType { Name = "Без изготовителя" });
            // Must come before the view-model is made, since the view-model is given no document
            // and is expected to read this one.
            Host.Open(doc);

            var settings = new View_НастройкаПроводников_DC();

            // The expected order is not the order in which the types were added.
            Assert.Equal(new[] { "Полоса 40x4", "Круглый проводник 8 мм" }, settings.ComboBox_Молниезащита_DuctTypes);
            Assert.Equal(new[] { "Полоса 40x4", "Круглый проводник 8 мм" }, settings.ComboBox_Заземление_DuctTypes);
            Assert.Equal(("800", "10000", "10000"), (settings.DuctHeightAboveLevelText, settings.StepHorizontalText, settings.StepVerticalText));
            // Right after the view-model is made, the document is expected to hold 800, 10000 and
            // 10000.
            Assert.Equal((800, 10000, 10000),
                (GlobalParameters.GetSavedDuctHeightAboveLevel(doc), GlobalParameters.GetSavedHorizontalStep(doc), GlobalParameters.GetSavedVerticalStep(doc)));

            settings.ComboBoxSelected_Молниезащита_DuctType = "Круглый проводник 8 мм";
            settings.ComboBoxSelected_Заземление_DuctType = "Полоса 40x4";
            settings.DuctHeightAboveLevelText = "1200";
            settings.StepVerticalText = "5000";
            // "6000,5" is expected not to be stored: the horizontal step still reads 10000 below.
            settings.StepHorizontalText = "6000,5";
            settings.SetDefaultDuctTypeAndParameters();

            Assert.Equal("Круглый проводник 8 мм", GlobalParameters.GetSavedCurrentDuctType_Молниезащита_Name(doc));
            Assert.Equal("Полоса 40x4", GlobalParameters.GetSavedCurrentDuctType_Заземление_Name(doc));
            // This tuple lists the vertical step before the horizontal one, unlike the check at
            // 345.
            Assert.Equal((1200, 5000, 10000),
                (GlobalParameters.GetSavedDuctHeightAboveLevel(doc), GlobalParameters.GetSavedVerticalStep(doc), GlobalParameters.GetSavedHorizontalStep(doc)));

            // A new view-model shows the saved choices, so they live in the document and not in
            // the first instance.
            var reopened = new View_НастройкаПроводников_DC();
            Assert.Equal(("Круглый проводник 8 мм", "Полоса 40x4"), (reopened.ComboBoxSelected_Молниезащита_DuctType, reopened.ComboBoxSelected_Заземление_DuctType));
            Assert.Equal(("1200", "5000"), (reopened.DuctHeightAboveLevelText, reopened.StepVerticalText));
        }
    }
}
