/*
 * Checks the lightning-protection zone handlers on a roof built by Roof: a level seen in its plan,
 * with one mast type per height. One test queues two picked masts and runs
 * handler_18_1_get_family_sumbol and then handler_18_2_raschet_zon_zaschiti to place a zone body
 * between them. The others queue a drawn square through DrawRegionAndBuild and run the
 * rolling-sphere handler, which turns the masts and the square's corners into triangular surfaces
 * and deletes the drawn region. The picks are queued before the handlers run, because the handlers
 * take them in queue order.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using LightningProtection.Handlers;
using RevitAsync;
using RevitAsync.Interfaces;
using Xunit;

namespace LightningProtection.Tests
{
    public class ZonesTests
    {
        /// <summary>
        /// Revit works in feet, and one foot is 304.8 mm; the tests give every length in mm.
        /// </summary>
        private static double Mm(double mm) => mm / 304.8;

        /// <summary>A roof level the given height up (mm) seen in its plan, and lightning masts of the given heights standing on it.</summary>
        private static (Document doc, Autodesk.Revit.UI.UIApplication uiapp) Roof(double roofHeight, params (double x, double y, double height)[] masts)
        {
            var doc = new Document();
            var roof = doc.Add(new Level { Elevation = Mm(roofHeight) });
            doc.ActiveView = doc.Add(new ViewPlan { GenLevel = roof });
            var family = doc.Add(new Family { Name = "Мачта", FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_SecurityDevices) });
            foreach (var (x, y, height) in masts)
            {
                // Height is a type parameter, so each mast needs a type of its own; the type
                // comment is what marks the element as a mast.
                var symbol = doc.Add(new FamilySymbol(family) { Name = "h=" + height });
                Host.Change(doc, () =>
                {
                    symbol.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS).Set("Мачта молниеприемная");
                    symbol.AddParameter("ADSK_Размер_Высота").Set(Mm(height));
                });
                // The masts stand on the roof level, at its elevation.
                doc.Add(new FamilyInstance(symbol) { Transform = new Transform { Origin = new XYZ(Mm(x), Mm(y), Mm(roofHeight)) } });
            }
            return (doc, Host.Open(doc));
        }

        /// <summary>The user draws a square region of the given side on the roof after the window posts the command.</summary>
        private static async Task DrawRegionAndBuild(Document doc, Autodesk.Revit.UI.UIApplication uiapp, double side)
        {
            // The sketch lies at the elevation of the active plan's level, so it lies on the roof.
            double z = doc.ActiveView!.GenLevel!.Elevation;
            var corners = new[] { new XYZ(0, 0, z), new XYZ(Mm(side), 0, z), new XYZ(Mm(side), Mm(side), z), new XYZ(0, Mm(side), z) };
            var sketch = new CurveLoop();
            // Taking the index modulo 4 joins the last corner back to the first, which closes the
            // loop.
            for (int i = 0; i < 4; i++) sketch.Append(Line.CreateBound(corners[i], corners[(i + 1) % 4]));
            // The queued loop stands in for the region the user draws when the handler asks for a
            // pick.
            uiapp.ActiveUIDocument!.Selection.Picks.Enqueue(sketch);

            IRevitTask scopedRevitTask = new RevitTask();
            scopedRevitTask.Register(new handler_18_3_create_kontur_for_sfera());
            scopedRevitTask.Register(new handler_18_3_create_kontur_for_sfera_2());
            // Only the precision is given (1000); the other text fields are left empty, the method
            // is KS and the check is limited to the roof.
            var parameter = new handler_18_3_parameter
            {
                FamilyNameVertex = "Сфера одиночная", SferaRadiusText = "", SferaVisotaText = "", TochnostText = "1000",
                BorderOffsetText = "", LevelOffsetText = "", Method = RMethod.KS, CheckOnlyRoof = true, CheckOnlyOutside = false
            };
            await RevitTask.RunAsync(async app =>
                await scopedRevitTask.RaiseNew<handler_18_3_create_kontur_for_sfera_2, handler_18_3_parameter, string>(parameter));
        }

        [Fact]
        public async Task Between_two_picked_masts_one_zone_body_stands_at_the_midpoint_along_them_with_their_distance_heights_and_class()
        {
            // The masts are 3000 mm apart in x and 4000 mm in y, so they are 5000 mm apart in
            // plan, with the midpoint at (2500, 4000) on a roof at 3000 mm.
            var (doc, uiapp) = Roof(3000, (1000, 2000, 5000), (4000, 6000, 6000));
            var masts = Host.All<FamilyInstance>(doc);
            // The masts get different classes, 2 and 3, so the test can tell which one the zone
            // takes.
            Host.Change(doc, () => { masts[0].AddParameter("Класс защиты по СО 153").Set(2); masts[1].AddParameter("Класс защиты по СО 153").Set(3); });
            var zoneFamily = doc.Add(new Family { Name = "Тело_защиты_от_двух_молниеприемников_СО_153_34_21_122_2003", FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_GenericModel) });
            foreach (var name in new[] { "L", "h1", "h2", "Класс защиты" }) zoneFamily.AddParameter(name);
            var zoneType = doc.Add(new FamilySymbol(zoneFamily) { Name = "Тело защиты" });
            // The picks are queued in order, so masts[0] becomes the first mast, whose height is
            // h1.
            foreach (var mast in masts) uiapp.ActiveUIDocument!.Selection.Picks.Enqueue(mast);

            // As the window does on its first tab (СО 153-34.21.122-2003).
            IRevitTask scopedRevitTask = new RevitTask();
            scopedRevitTask.Register(new handler_18_1_get_family_sumbol());
            scopedRevitTask.Register(new handler_18_2_raschet_zon_zaschiti());
            await RevitTask.RunAsync(async app =>
            {
                var parameter = new handler_18_parameter { BuiltInCategory = BuiltInCategory.OST_GenericModel, FamilyName = zoneFamily.Name, Method = RMethod.CO };
                var fsCollection = await scopedRevitTask.RaiseNew<handler_18_1_get_family_sumbol, handler_18_parameter, System.Collections.ObjectModel.ObservableCollection<FamilySymbol>>(parameter);
                // The first handler looks up the types of the named family; the first type found
                // is passed on to the second handler, which places the body.
                parameter.FamilySymbol = fsCollection?.FirstOrDefault();
                await scopedRevitTask.RaiseNew<handler_18_2_raschet_zon_zaschiti, handler_18_parameter, FamilyInstance>(parameter);
            });

            var zone = Assert.Single(Host.All<FamilyInstance>(doc), i => i.Symbol == zoneType);
            Assert.True(zone.Transform.Origin.IsAlmostEqualTo(new XYZ(Mm(2500), Mm(4000), Mm(3000))));
            // The body points from the first mast to the second: (3000, 4000) divided by 5000
            // gives (0.6, 0.8).
            Assert.True(zone.Transform.BasisX.IsAlmostEqualTo(new XYZ(0.6, 0.8, 0)));
            // L is the distance in plan, h1 and h2 the masts' heights, all in feet.
            Assert.Equal(new[] { 5000.0, 5000, 6000 }, new[] { "L", "h1", "h2" }.Select(p => Math.Round(zone.LookupParameter(p)!.AsDouble() * 304.8, 6)));
            // Of the classes 2 and 3, the zone gets 2.
            Assert.Equal(2, zone.LookupParameter("Класс защиты")!.AsInteger());
        }

        /// <summary>
        /// Two roof heights, 3000 and 40000 mm, check that the surfaces follow the level's
        /// elevation.
        /// </summary>
        [Theory(Timeout = 60000)]
        [InlineData(3000)]
        [InlineData(40000)]
        public async Task The_rolling_sphere_builds_a_surface_over_each_triangle_of_the_masts_and_the_region_corners_and_deletes_the_region(double roof)
        {
            // The last mast stands 20 mm in from the roof's edge: a thin triangle along the edge joins it to both corners.
            var masts = new[] { (5000.0, 5000.0, 5000.0), (15000, 6000, 6000), (9000, 15000, 7000), (10000, 20, 5000) };
            // The masts are placed inside a 20000 mm square that starts at the origin.
            var (doc, uiapp) = Roof(roof, masts);

            await DrawRegionAndBuild(doc, uiapp, 20000);

            // 4 corners and 4 masts inside them triangulate into 2·8 − 2 − 4 = 10 triangles, each with a mast.
            var surfaces = Host.All<TopographySurface>(doc);
            // Ten triangles come from 2 times 8 points, minus 2, minus 4 points on the outline;
            // every triangle has a mast at one of its corners.
            Assert.Equal(10, surfaces.Count);
            // The drawn region no longer exists once the build has finished.
            Assert.Empty(Host.All<FilledRegion>(doc));
            // A ray cast straight up at each mast through a 3D view meets the surfaces at the mast's top.
            var view = doc.Add(new View3D());
            // A ray at a mast can hit several triangles that share that mast, so the highest hit
            // is taken, rounded to 0.001 mm.
            var tops = await Task.Run(() => masts.Select(m => surfaces
                .SelectMany(s => new ReferenceIntersector(s.Id, FindReferenceTarget.All, view).Find(new XYZ(Mm(m.Item1), Mm(m.Item2), 0), XYZ.BasisZ))
                .Max(r => Math.Round(r.GetReference().GlobalPoint!.Z * 304.8, 3))).ToList());
            // On the 3000 mm roof, the first mast's top is expected at 3000 + 5000 = 8000 mm.
            Assert.Equal(masts.Select(m => roof + m.Item3), tops);
        }

        [Fact]
        public async Task Without_masts_in_the_region_nothing_is_triangulated_and_the_region_is_deleted()
        {
            // The only mast stands at x = 25000 mm, outside the 20000 mm square.
            var (doc, uiapp) = Roof(3000, (25000, 5000, 5000));

            await DrawRegionAndBuild(doc, uiapp, 20000);

            Assert.Empty(Host.All<TopographySurface>(doc));
            Assert.Empty(Host.All<FilledRegion>(doc));
        }
    }
}
