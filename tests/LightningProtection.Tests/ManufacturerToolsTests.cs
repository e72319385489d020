/*
 * Runs two external commands against one opened document, with the user's answer to their prompt
 * queued through Host.Answer. On "No" the first command returns Cancelled and changes nothing. On
 * "Yes" the first command copies the manufacturer into the device type's built-in manufacturer
 * parameter, and the second does the same for conductor duct types and also fills their Марка from
 * ADSK_Марка.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Xunit;

namespace LightningProtection.Tests
{
    public class ManufacturerToolsTests
    {
        /// <summary>
        /// The fixed Guids under which the two source parameters are added to the types below.
        /// </summary>
        private static readonly Guid Manufacturer = new Guid("a8cdbf7b-d60a-485e-a520-447d2055f351");
        private static readonly Guid Mark = new Guid("2204049c-d557-4dfc-8d70-13f19715e46d");

        [Fact]
        public void After_the_users_Yes_the_Veltetec_types_get_the_manufacturer_and_the_duct_types_their_mark()
        {
            var doc = new Document();
            var family = doc.Add(new Family { Name = "Разрядник", FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_SecurityDevices) });
            var device = doc.Add(new FamilySymbol(family) { Name = "Тип 1" });
            var conductor = doc.Add(new DuctType { Name = "Круглый проводник 8 мм" });
            var other = doc.Add(new DuctType { Name = "Воздуховод" });
            foreach (var type in new ElementType[] { device, conductor })
            {
                Host.Change(doc, () => type.AddParameter("ADSK_Завод-изготовитель", Manufacturer).Set("Veltetec"));
                Host.Change(doc, () => type.AddParameter("ADSK_Марка", Mark).Set("МЗ-8"));
                // Марка is added empty, so any value it holds afterwards was written by the
                // commands.
                type.AddParameter("Марка", MZ_.Марка.Guid);
            }
            var session = Host.Open(doc);

            Host.Answer("No");
            // The command returns Cancelled, and the manufacturer parameter stays null.
            Assert.Equal(Autodesk.Revit.UI.Result.Cancelled, Host.Execute(new ExCom_Com_Test_4_Изготовитель(), session));
            Assert.Null(device.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString());

            Host.Answer("Yes");
            Host.Execute(new ExCom_Com_Test_4_Изготовитель(), session);
            Host.Execute(new ExCom_Com_Test_5_ИзготовительВоздуховоды(), session);

            Assert.Equal("Veltetec", device.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString());
            Assert.Equal(("Veltetec", "МЗ-8"), (conductor.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString(), conductor.get_Parameter(MZ_.Марка.Guid)!.AsString()));
            // The plain duct type has none of the source parameters, and it is left untouched.
            Assert.Null(other.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString());
        }
    }
}
