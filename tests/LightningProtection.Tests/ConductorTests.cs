using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Xunit;

namespace LightningProtection.Tests
{
    /// <summary>The conductor commands as Revit runs them: Execute, then the posted command with what the user draws, then Idling.</summary>
    public class ConductorTests
    {
        /// <summary>
        /// Project saves these names as the current conductor types, and the tests compare each
        /// duct's type name against them.
        /// </summary>
        private const string Grounding = "Полоса 40x4", Lightning = "Круглый проводник 8 мм";
        /// <summary>
        /// Level is the level's elevation in feet. Height adds the saved 500 mm, converted at 304.8
        /// mm per foot: 3 + 1.6404 ≈ 4.640 ft.
        /// </summary>
        private const double Level = 3, Height = Level + 500 / 304.8;

        /// <summary>A plan of a level with the two conductor types, their fittings in the routing preferences, and the saved settings.</summary>
        private static (Document, UIApplication) Project(bool saved = true)
        {
            var doc = new Document();
            var level = doc.Add(new Level { Elevation = Level });
            doc.Add(new Element { Category = Category.GetCategory(doc, BuiltInCategory.OST_DuctSystem) });
            var types = new[] { Grounding, Lightning }.Select(name => doc.Add(new DuctType { Name = name })).ToList();
            // Each fitting family gets as many connectors as its group needs: two for an elbow,
            // three for a junction, four for a cross. The fitting assertion later counts them by
            // family name.
            var fittings = new[] { (RoutingPreferenceRuleGroupType.Elbows, 2), (RoutingPreferenceRuleGroupType.Junctions, 3), (RoutingPreferenceRuleGroupType.Crosses, 4) }
                .Select(fitting =>
                {
                    var family = doc.Add(new Family { Name = fitting.Item1.ToString() });
                    // Take keeps the first n of the four horizontal directions: the elbow's
                    // connectors point along +X and +Y, the junction adds −X and the cross adds
                    // −Y. Each frame sits at the family origin.
                    family.ConnectorFrames.AddRange(new[] { XYZ.BasisX, XYZ.BasisY, -XYZ.BasisX, -XYZ.BasisY }.Take(fitting.Item2).Select(end => new Transform { BasisZ = end }));
                    return (fitting.Item1, symbol: doc.Add(new FamilySymbol(family)));
                }).ToList();
            // Activating symbols and adding routing rules change the document, so they run inside
            // Host.Change. Placing an inactive symbol throws.
            Host.Change(doc, () =>
            {
                foreach (var (group, symbol) in fittings)
                {
                    symbol.Activate();
                    types.ForEach(type => type.RoutingPreferenceManager.AddRule(group, new RoutingPreferenceRule(symbol.Id, ""), 0));
                }
            });
            var uiapp = Host.Open(doc);
            // The plan's GenLevel is the level at 3 ft, which the expected duct height is measured
            // from.
            uiapp.ActiveUIDocument!.ActiveView = doc.Add(new ViewPlan { GenLevel = level });
            // With saved false the type names stay unset while the height and steps are still
            // saved; the Unsaved tests rely on this.
            if (saved)
            {
                GlobalParameters.SaveCurrentDuctType_Заземление_Name(doc, Grounding);
                GlobalParameters.SaveCurrentDuctType_Молниезащита_Name(doc, Lightning);
            }
            // Heights and steps are saved in millimetres: 500 mm above the level, steps of 3000 mm
            // and 5000 mm.
            GlobalParameters.SaveDuctHeightAboveLevel(doc, 500);
            GlobalParameters.SaveVerticalStep(doc, 3000);
            GlobalParameters.SaveHorizontalStep(doc, 5000);
            return (doc, uiapp);
        }

        /// <summary>The user presses the button, then draws in the command it posts: a duct's points or a region's boundary.</summary>
        private static void Run(IExternalCommand command, UIApplication uiapp, params object[] clicks)
        {
            // Execute must succeed even when nothing gets posted. The picks are queued only
            // afterwards, so the posted command, run by Idle, is what consumes them.
            Assert.Equal(Result.Succeeded, Host.Execute(command, uiapp));
            foreach (var point in clicks) uiapp.ActiveUIDocument!.Selection.Picks.Enqueue(point);
            // Idle runs whichever command Execute posted, then raises Idling. With nothing posted
            // it only raises Idling and leaves the picks queued.
            uiapp.Idle();
        }

        private static CurveLoop Rectangle()
        {
            // A 20 × 12 ft rectangle at the level's elevation, with a perimeter of 64 ft.
            var corners = new[] { new XYZ(0, 0, Level), new XYZ(20, 0, Level), new XYZ(20, 12, Level), new XYZ(0, 12, Level) };
            var loop = new CurveLoop();
            // The modulo closes the loop, so the fourth side runs from the last corner back to the
            // first.
            for (int i = 0; i < 4; i++) loop.Append(Line.CreateBound(corners[i], corners[(i + 1) % 4]));
            return loop;
        }

        private static Line Path(Duct duct) => (Line)((LocationCurve)duct.Location!).Curve;

        public static TheoryData<IExternalCommand, string> Contours => new()
        {
            { new ExCom_02_ПроводникиПоКонтуруЗаземления(), Grounding },
            { new ExCom_LP_1_Create_New_Ducts_Area(), Lightning },
        };

        [Theory, MemberData(nameof(Contours))]
        public void A_region_drawn_after_the_contour_command_becomes_conductors_along_its_sides_and_across_it_at_the_steps(IExternalCommand command, string type)
        {
            var (doc, uiapp) = Project();
            Run(command, uiapp, Rectangle());

            var ducts = Host.All<Duct>(doc);
            Assert.All(ducts, duct => Assert.Equal(type, duct.DuctType!.Name));
            // The summed distance of both ends from Height must be under 1e-6, so every duct lies
            // flat 500 mm above the level.
            Assert.All(ducts.Select(Path), line => Assert.True(Math.Abs(line.GetEndPoint(0).Z - Height) + Math.Abs(line.GetEndPoint(1).Z - Height) < 1e-6));
            // A side line has both ends on x = 0 or 20 and zero X direction, or both ends on y = 0
            // or 12 and zero Y direction. The exact zero test holds only for lines drawn exactly
            // axis-parallel.
            bool OnSide(Line line) => new[] { line.GetEndPoint(0), line.GetEndPoint(1) }.All(p => p.X < 1e-6 || p.X > 20 - 1e-6) && line.Direction.X == 0
                || new[] { line.GetEndPoint(0), line.GetEndPoint(1) }.All(p => p.Y < 1e-6 || p.Y > 12 - 1e-6) && line.Direction.Y == 0;
            // The side pieces, split wherever the grid meets a side, must add up to the whole
            // perimeter, 2 × (20 + 12) = 64 ft, to six decimals.
            Assert.Equal(64, ducts.Select(Path).Where(OnSide).Sum(line => line.Length), 6);
            // Across: one line along Y 5000 mm from a side, one along X 3000 mm from a side, each from side to side.
            var across = ducts.Select(Path).Where(line => !OnSide(line)).ToList();
            // A step counts from either side. 5000 mm is 16.404 ft, so across a 20 ft width the
            // line may stand at 16.404 ft or at 3.596 ft.
            bool AtStep(double at, double width, double step) => Math.Abs(at - step / 304.8) < 1e-6 || Math.Abs(width - at - step / 304.8) < 1e-6;
            // Lines along Y at the 5000 mm step must total the 12 ft height, and lines along X at
            // the 3000 mm step (9.843 ft) must total the 20 ft width.
            Assert.Equal(12, across.Where(line => line.Direction.X == 0 && AtStep(line.Origin.X, 20, 5000)).Sum(line => line.Length), 6);
            Assert.Equal(20, across.Where(line => line.Direction.Y == 0 && AtStep(line.Origin.Y, 12, 3000)).Sum(line => line.Length), 6);
            // Elbows at the four corners, junctions where the grid meets the sides, a cross where it crosses.
            Assert.Equal(new[] { ("Crosses", 1), ("Elbows", 4), ("Junctions", 4) },
                Host.All<FamilyInstance>(doc).GroupBy(fitting => fitting.Symbol.Family.Name).Select(g => (g.Key, g.Count())).OrderBy(g => g.Key));
            // The sketched region must be gone once the conductors exist.
            Assert.Empty(Host.All<FilledRegion>(doc));
        }

        [Fact]
        public void A_grid_line_crossing_a_notched_region_four_times_gives_conductors_only_inside_it()
        {
            var (doc, uiapp) = Project();
            // A region 35 × 24 ft with a notch 20–25 ft wide from the top down to 12 ft. Its first side is the notch's
            // bottom, so the first crossing found on the grid line 3000 mm below the top is the notch's side.
            var corners = new[] { (25, 12), (20, 12), (20, 24), (0, 24), (0, 0), (35, 0), (35, 24), (25, 24) }.Select(c => new XYZ(c.Item1, c.Item2, Level)).ToArray();
            var notched = new CurveLoop();
            for (int i = 0; i < corners.Length; i++) notched.Append(Line.CreateBound(corners[i], corners[(i + 1) % corners.Length]));
            Run(new ExCom_02_ПроводникиПоКонтуруЗаземления(), uiapp, notched);

            // The grid line lies at y = 24 − 3000/304.8 ≈ 14.157 ft, above the notch's bottom at
            // 12. It therefore meets the boundary at x = 0, 20, 25 and 35.
            var across = Host.All<Duct>(doc).Select(Path).Where(line => line.Direction.Y == 0 && Math.Abs(line.Origin.Y - (24 - 3000 / 304.8)) < 1e-6).ToList();
            // Only the inside spans 0–20 and 25–35 count: 20 + 10 = 30 ft.
            Assert.Equal(30, across.Sum(line => line.Length), 6);
            // A midpoint between 20 and 25 would mean a conductor across the notch, outside the
            // region.
            Assert.DoesNotContain(across, line => line.Evaluate(0.5, true).X is > 20 and < 25);
        }

        [Fact]
        public void A_region_drawn_in_a_section_facing_along_Y_becomes_conductors_in_its_plane()
        {
            var (doc, uiapp) = Project();
            // The section's direction lies along Y, so its angle to Y is zero and only the tilt is turned back.
            uiapp.ActiveUIDocument!.ActiveView = doc.Add(new ViewSection { ViewDirection = XYZ.BasisY });
            // The wall lies in the XZ plane at y = 0, 20 ft along −X and 12 ft high, so every
            // conductor made from it must keep y = 0.
            var corners = new[] { new XYZ(0, 0, 0), new XYZ(-20, 0, 0), new XYZ(-20, 0, 12), new XYZ(0, 0, 12) };
            var wall = new CurveLoop();
            for (int i = 0; i < 4; i++) wall.Append(Line.CreateBound(corners[i], corners[(i + 1) % 4]));
            Run(new ExCom_02_ПроводникиПоКонтуруЗаземления(), uiapp, wall);

            var lines = Host.All<Duct>(doc).Select(Path).ToList();
            Assert.All(lines, line => Assert.True(Math.Abs(line.GetEndPoint(0).Y) + Math.Abs(line.GetEndPoint(1).Y) < 1e-6));
            // The four sides, one line across at 5000 mm and one at 3000 mm.
            Assert.Equal(64 + 12 + 20, lines.Sum(line => line.Length), 6);
            Assert.Empty(Host.All<FilledRegion>(doc));
        }

        [Theory]
        [InlineData(typeof(ExCom_01_ОдиночныйПроводник), Lightning)]
        [InlineData(typeof(ExCom_01_ОдиночныйПроводникЗаземления), Grounding)]
        public void The_single_conductor_command_leaves_the_users_conductor_of_the_saved_type_at_the_saved_height_and_no_seed(Type command, string type)
        {
            var (doc, uiapp) = Project();
            // Both picks are at z = 0, yet the assertion expects the ends at Height.
            Run((IExternalCommand)Activator.CreateInstance(command)!, uiapp, new XYZ(1, 2, 0), new XYZ(9, 2, 0));

            // Assert.Single requires that exactly one duct, the user's, remains in the document.
            var duct = Assert.Single(Host.All<Duct>(doc));
            Assert.Equal(type, duct.DuctType!.Name);
            Assert.True(Path(duct).GetEndPoint(0).IsAlmostEqualTo(new XYZ(1, 2, Height)) && Path(duct).GetEndPoint(1).IsAlmostEqualTo(new XYZ(9, 2, Height)));
        }

        /// <summary>
        /// Each command gets one drawn item, and Run adds a spare point, making two picks in all.
        /// </summary>
        public static TheoryData<IExternalCommand, object> Unsaved => new()
        {
            { new ExCom_01_ОдиночныйПроводник(), new XYZ(1, 2, 0) },
            { new ExCom_01_ОдиночныйПроводникЗаземления(), new XYZ(1, 2, 0) },
            { new ExCom_02_ПроводникиПоКонтуруЗаземления(), Rectangle() },
        };

        [Theory, MemberData(nameof(Unsaved))]
        public void With_no_saved_conductor_type_nothing_is_posted(IExternalCommand command, object drawn)
        {
            var (doc, uiapp) = Project(saved: false);
            Run(command, uiapp, drawn, new XYZ(9, 2, 0));

            Assert.Empty(Host.All<Duct>(doc));
            Assert.Empty(Host.All<FilledRegion>(doc));
            // Both picks still being queued shows that no command was posted to consume them.
            Assert.Equal(2, uiapp.ActiveUIDocument!.Selection.Picks.Count);
        }
    }
}
