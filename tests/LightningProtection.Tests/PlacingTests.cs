using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI.Selection;
using LightningProtection.Views;
using Xunit;

namespace LightningProtection.Tests
{
    public class PlacingTests
    {
        /// <summary>A family of security devices whose types carry the type comment the window looks for.</summary>
        private static FamilySymbol[] AddFamily(Document doc, string name, string typeComment, params string[] types)
        {
            var family = doc.Add(new Family { Name = name, FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_SecurityDevices) });
            // The rods test later reads this parameter, by its GUID, from each placed instance.
            family.AddParameter("Id проводника", FOP_.Id_проводника.Guid);
            var symbols = types.Select(type => doc.Add(new FamilySymbol(family) { Name = type })).ToArray();
            // Setting the type comment changes the document, so it runs inside Host.Change.
            Host.Change(doc, () => { foreach (var symbol in symbols) symbol.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS).Set(typeComment); });
            return symbols;
        }

        private static FamilyInstance[] Placed(Document doc, FamilySymbol symbol) => Host.All<FamilyInstance>(doc).Where(i => i.Symbol == symbol).ToArray();

        /// <summary>
        /// The instance's offset from its level, in feet.
        /// </summary>
        private static double Offset(Element element) => element.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM).AsDouble();

        /// <summary>Opens a window's view-model as its command does, inside Revit's API context, where the loads it starts wait their turn.</summary>
        private static T Opened<T>(Func<T> open)
        {
            T window = default!;
            // Wait blocks until the delegate has run inside the API context, so the view-model
            // exists before the test uses it.
            RevitAsync.RevitTask.RunAsync(_ => { window = open(); return Task.CompletedTask; }).Wait();
            return window;
        }

        [Fact]
        public void The_mast_window_lists_the_mast_families_and_places_the_chosen_type_at_the_picked_point_until_Esc()
        {
            var doc = new Document();
            var level = doc.Add(new Level { Elevation = 10 });
            doc.ActiveView = doc.Add(new View { GenLevel = level });
            var masts = AddFamily(doc, "Мачта МП", "Мачта молниеприемная", "h=10", "h=12");
            // A family with a different type comment, which the mast window must leave out.
            AddFamily(doc, "Шина", "Шина заземления", "100");
            var picks = Host.Open(doc).ActiveUIDocument!.Selection.Picks;

            var mastWindow = Opened(() => new View_ВставкаМачты_DC());
            Assert.Equal(new[] { masts[0].Family }, mastWindow.Families);
            Assert.Equal(masts, mastWindow.FamilySymbols);

            mastWindow.SelectedFamilySymbol = masts[1];
            // The height is entered as text in millimetres: 1500 mm is 4.921 ft above the level at
            // 10 ft.
            mastWindow.VisheUrovniaText = "1500";
            picks.Enqueue(new XYZ(5, 7, 0));
            mastWindow.Action();

            var mast = Assert.Single(Placed(doc, masts[1]));
            // The picked Z is ignored, and the origin stands at the level's 10 ft plus the 1500 mm
            // height.
            Assert.True(mast.Transform.Origin.IsAlmostEqualTo(new XYZ(5, 7, 10 + 1500 / 304.8)));
            Assert.Equal(level.Id, mast.LevelId);
            Assert.Equal(1500 / 304.8, Offset(mast), 9);

            // RepeatApply is static, so the finally resets it for other tests. With it set, Action
            // keeps picking until a cancel.
            AppMain.RepeatApply = true;
            try
            {
                picks.Enqueue(new XYZ(1, 1, 0));
                // The queued exception acts as Esc: the first point gets a mast, the cancel ends
                // the loop, and the last point stays queued.
                picks.Enqueue(new Autodesk.Revit.Exceptions.OperationCanceledException());
                picks.Enqueue(new XYZ(2, 2, 0));
                mastWindow.Action();
            }
            finally { AppMain.RepeatApply = false; }
            Assert.Equal(2, Placed(doc, masts[1]).Length);
            Assert.Single(picks);
        }

        [Fact]
        public void Grounding_rods_stand_along_the_picked_conductor_or_below_the_level_at_the_picked_point()
        {
            var doc = new Document();
            var level = doc.Add(new Level());
            doc.ActiveView = doc.Add(new View { GenLevel = level });
            var rod = AddFamily(doc, "Стержень", "Стержень заземления", "L=1500")[0];
            var ductType = doc.Add(new DuctType());
            Duct duct = null!;
            // A 10000 mm duct along X from the origin, created inside Host.Change because it
            // changes the document.
            Host.Change(doc, () => duct = Duct.Create(doc, ElementId.InvalidElementId, ductType.Id, level.Id, XYZ.Zero, new XYZ(10000 / 304.8, 0, 0)));
            var picks = Host.Open(doc).ActiveUIDocument!.Selection.Picks;

            var rodsWindow = Opened(() => new View_ВставкаЗаземлителей_DC { OnConductor = true, ShagText = "3000", NizheUrovniaText = "500" });
            // The window preselects the only rod type.
            Assert.Equal(rod, rodsWindow.SelectedFamilySymbol);
            picks.Enqueue(duct);
            rodsWindow.Action();

            // 10 m at a 3 m step leaves 1 m, less than half a step: the rods stand at 3 and 6 m, 0.5 m down.
            var rods = Placed(doc, rod);
            Assert.Equal(new[] { 3000, 6000 }, rods.Select(r => r.Transform.Origin.X.FeetIntoMM()));
            Assert.All(rods, r => Assert.Equal((0, -500), (r.Transform.Origin.Y.FeetIntoMM(), r.Transform.Origin.Z.FeetIntoMM())));
            // Each rod's conductor-id parameter must hold the picked duct's id value.
            Assert.All(rods, r => Assert.Equal(duct.Id.Value, r.get_Parameter(FOP_.Id_проводника.Guid)!.AsDouble()));

            // With no pick queued, a second Action adds no rods.
            rodsWindow.Action();
            Assert.Equal(2, Placed(doc, rod).Length);

            rodsWindow.OnConductor = false;
            picks.Enqueue(new XYZ(1, 2, 0));
            rodsWindow.Action();
            var single = Placed(doc, rod)[2];
            // Away from a conductor the rod stands at the picked X and Y, 500 mm below the level,
            // with a negative offset.
            Assert.True(single.Transform.Origin.IsAlmostEqualTo(new XYZ(1, 2, -500 / 304.8)));
            Assert.Equal(-500 / 304.8, Offset(single), 9);
        }

        [Fact]
        public void A_bus_placed_in_a_view_without_a_level_is_offset_from_the_zero_level()
        {
            var doc = new Document();
            foreach (var elevation in new[] { -3.5, 0, 9.0 })
                doc.Add(new Level { Elevation = elevation, Category = Category.GetCategory(doc, BuiltInCategory.OST_Levels) });
            // The view has no GenLevel, so the bus is measured from elevation 0 rather than from
            // the levels at −3.5 or 9 ft.
            doc.ActiveView = doc.Add(new View());
            var bus = AddFamily(doc, "Шина", "Шина заземления", "100")[0];
            Host.Open(doc).ActiveUIDocument!.Selection.Picks.Enqueue(new XYZ(3, 4, 0));

            var busWindow = Opened(() => new View_ВставкаШины_DC { VisheUrovniaText = "300" });
            Assert.Equal(bus, busWindow.SelectedFamilySymbol);
            busWindow.Action();

            var placed = Assert.Single(Placed(doc, bus));
            // 300 mm above elevation 0 gives Z = 300/304.8 ≈ 0.984 ft, which must equal the
            // offset.
            Assert.True(placed.Transform.Origin.IsAlmostEqualTo(new XYZ(3, 4, 300 / 304.8)));
            Assert.Equal(300 / 304.8, Offset(placed), 9);
        }
    }
}
