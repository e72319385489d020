/*
 * Checks two handlers run in sequence through a scoped RevitTask inside RevitTask.RunAsync.
 * handler_10_get_families_in_doc receives a type-comment string and returns the families it finds.
 * handler_11_get_family_types_symbols_in_family receives the first of those families and returns
 * its types. The document is built and opened through Host before either handler is raised.
 */
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using LightningProtection.Handlers;
using RevitAsync;
using RevitAsync.Interfaces;
using Xunit;

namespace LightningProtection.Tests
{
    public class FamilyHandlersTests
    {
        [Fact]
        public async Task The_families_with_a_type_of_the_type_comment_and_their_types_are_found()
        {
            var doc = new Document();
            // Each family is added to the same doc, so both handlers later see all three families.
            Family AddFamily(string name, BuiltInCategory category) =>
                doc.Add(new Family { Name = name, FamilyCategory = Category.GetCategory(doc, category) });
            FamilySymbol AddType(Family family, string name, string comment)
            {
                var symbol = doc.Add(new FamilySymbol(family) { Name = name });
                // The type comment is written inside Host.Change, as Revit parameters are set
                // within a change.
                Host.Change(doc, () => symbol.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS).Set(comment));
                return symbol;
            }
            Family mast = AddFamily("Мачта МП", BuiltInCategory.OST_SecurityDevices);
            // This type keeps an empty comment, yet it is still expected among the mast's types
            // because the second handler lists every type of the family.
            AddType(mast, "h=12", "");
            AddType(mast, "h=10", "Мачта молниеприемная");
            AddType(AddFamily("Шина", BuiltInCategory.OST_ElectricalEquipment), "100", "Шина заземления");
            // A GenericModel family with the matching comment is expected to be left out, so the
            // search keeps only the mast family.
            AddType(AddFamily("Мачта обобщенная", BuiltInCategory.OST_GenericModel), "h=8", "Мачта молниеприемная");
            Host.Open(doc);

            IRevitTask scopedRevitTask = new RevitTask();
            scopedRevitTask.Register(new handler_10_get_families_in_doc());
            scopedRevitTask.Register(new handler_11_get_family_types_symbols_in_family());
            ObservableCollection<Family>? families = null;
            ObservableCollection<FamilySymbol>? symbols = null;
            await RevitTask.RunAsync(async uiapp =>
            {
                // families[0] is taken without a check, so this line relies on the first handler
                // finding at least one family.
                families = await scopedRevitTask.RaiseNew<handler_10_get_families_in_doc, string, ObservableCollection<Family>>("Мачта молниеприемная");
                symbols = await scopedRevitTask.RaiseNew<handler_11_get_family_types_symbols_in_family, Family, ObservableCollection<FamilySymbol>>(families[0]);
            });

            Assert.Equal(new[] { mast }, families);
            // The expected order h=10, h=12 is the reverse of the order in which the types were
            // added.
            Assert.Equal(new[] { "h=10", "h=12" }, symbols!.Select(s => s.Name));
        }
    }
}
