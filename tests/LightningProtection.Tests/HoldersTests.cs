/*
 * Exercises three windows that work on conductors, which are ducts picked through the queued
 * selection. The holder window places holders along a picked conductor at a step and start offset,
 * with a hosted sloped-roof variant. The turning window rotates a conductor's holders, a single
 * holder, or a compensator about its own axis. The compensator window splits a picked conductor
 * into pieces at a spacing and joins the fittings in between. AppMain.RepeatApply set to true
 * makes a window repeat its pick until a cancellation is dequeued.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using LightningProtection.Views;
using Xunit;

namespace LightningProtection.Tests
{
    /// <summary>Holders along conductors, turning holders and compensators, and compensators set into conductors.</summary>
    public class HoldersTests
    {
        /// <summary>
        /// Converts millimetres to feet; 304.8 mm make one foot.
        /// </summary>
        private static double Mm(double mm) => mm / 304.8;

        /// <summary>A straight conductor 3 m above its level (at the given elevation, mm), from x = 0 to x = length (mm) along X.</summary>
        private static Duct AddConductor(Document doc, double length, double y = 0, double elevation = 0)
        {
            // Each call adds its own level and duct type, so several conductors in one document
            // never share them.
            var level = doc.Add(new Level { Elevation = Mm(elevation) });
            var ductType = doc.Add(new DuctType { Name = "Круглый проводник 8 мм" });
            Duct duct = null!;
            Host.Change(doc, () => duct = Duct.Create(doc, ElementId.InvalidElementId, ductType.Id, level.Id, new XYZ(0, Mm(y), Mm(elevation + 3000)), new XYZ(Mm(length), Mm(y), Mm(elevation + 3000))));
            return duct;
        }

        /// <summary>A duct fitting family whose two connectors, 100 mm apart, face away along X, or meet at a right angle.</summary>
        private static FamilySymbol AddFitting(Document doc, string name, bool straight = true)
        {
            var family = doc.Add(new Family { Name = name, FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_DuctFitting) });
            family.AddParameter("Id проводника", FOP_.Id_проводника.Guid);
            // Each frame's BasisZ points away from the fitting body: −X at the first end, then +X
            // for a straight fitting or +Y for a right-angle one.
            family.ConnectorFrames.Add(new Transform { Origin = new XYZ(Mm(-50), 0, 0), BasisX = XYZ.BasisY, BasisY = XYZ.BasisZ, BasisZ = -XYZ.BasisX });
            family.ConnectorFrames.Add(straight
                ? new Transform { Origin = new XYZ(Mm(50), 0, 0), BasisX = XYZ.BasisY, BasisY = -XYZ.BasisZ, BasisZ = XYZ.BasisX }
                : new Transform { Origin = new XYZ(0, Mm(50), 0), BasisX = XYZ.BasisX, BasisY = XYZ.BasisZ, BasisZ = XYZ.BasisY });
            return doc.Add(new FamilySymbol(family) { Name = "100" });
        }

        /// <summary>
        /// Filters on the symbol, so holders of different types in one document are counted apart.
        /// </summary>
        private static FamilyInstance[] Instances(Document doc, FamilySymbol symbol) => Host.All<FamilyInstance>(doc).Where(i => i.Symbol == symbol).ToArray();

        /// <summary>A family of flat-roof holders that stand 50 mm below the conductor and carry the conductor's id.</summary>
        private static FamilySymbol AddHolder(Document doc)
        {
            var family = doc.Add(new Family { Name = "Держатель", FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_SecurityDevices) });
            family.AddParameter("Id проводника", FOP_.Id_проводника.Guid);
            var holder = doc.Add(new FamilySymbol(family) { Name = "Тип 1" });
            Host.Change(doc, () =>
            {
                holder.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS).Set("Держатель проводника плоская кровля");
                // The 50 mm offset is why the holders' origins stand 50 mm below the conductor.
                holder.AddParameter("Смещение основы от проводника").Set(Mm(50));
            });
            return holder;
        }

        [Fact]
        public void Holders_stand_along_the_picked_conductor_at_the_step_and_offset_and_Esc_ends_the_repeats()
        {
            var doc = new Document();
            var holder = AddHolder(doc);
            var conductor = AddConductor(doc, 5000, elevation: 9600);
            var picks = Host.Open(doc).ActiveUIDocument!.Selection.Picks;

            var window = new View_ВставкаДержателей_DC();
            Assert.Equal(holder, window.SelectedFamilySymbol_Horizontal);
            // Step 2000 and offset 500 on a 5000 mm conductor give 500, 2500 and 4500; the next
            // position, 6500, lies past the end.
            window.ShagText = "2000";
            window.OtstupText = "500";
            picks.Enqueue(conductor);
            window.Apply();

            var holders = Instances(doc, holder);
            Assert.Equal(new[] { 500, 2500, 4500 }, holders.Select(h => h.Transform.Origin.X.FeetIntoMM()));
            // Z = 9600 + 3000 − 50 = 12550 mm: the conductor height less the holder offset.
            Assert.All(holders, h => Assert.Equal((0, 12550), (h.Transform.Origin.Y.FeetIntoMM(), h.Transform.Origin.Z.FeetIntoMM())));
            Assert.All(holders, h => Assert.Equal(conductor.Id.Value, h.get_Parameter(FOP_.Id_проводника.Guid)!.AsInteger()));

            AppMain.RepeatApply = true;
            try
            {
                // The cancellation is dequeued first and ends the repeats, so no holder is added
                // and the conductor pick is left in the queue.
                picks.Enqueue(new Autodesk.Revit.Exceptions.OperationCanceledException());
                picks.Enqueue(conductor);
                window.Apply();
            }
            finally { AppMain.RepeatApply = false; }
            Assert.Equal(3, Instances(doc, holder).Length);
            Assert.Single(picks);

            // A conductor drawn on a roof rising 30° along Y gets the sloped-roof holders, hosted on that roof's
            // plane: they stand 50 mm off the plane, whatever the level's elevation, also once the view it was
            // drawn in is deleted.
            var sloped = doc.Add(new FamilySymbol(doc.Add(new Family { Name = "Держатель наклонный", FamilyCategory = holder.Category })) { Name = "Тип 1" });
            sloped.Family.AddParameter("Id проводника", FOP_.Id_проводника.Guid);
            var onRoof = AddConductor(doc, 5000, y: 2000, elevation: 9600);
            // The plane rises 500 mm over 866 mm along Y, which is a 30° slope, and starts at the
            // conductor's height of 12600 mm.
            var roof = new[] { new XYZ(0, Mm(2000), Mm(12600)), new XYZ(Mm(5000), Mm(2000), Mm(12600)), new XYZ(Mm(5000), Mm(2000 + 866), Mm(13100)) };
            var view = doc.Add(new ViewPlan());
            Host.Change(doc, () =>
            {
                sloped.AddParameter("Смещение основы от проводника").Set(Mm(50));
                onRoof.AddParameter("Id вида", FOP_.Id_вида.Guid).Set((int)view.Id.Value);
                // The roof plane is stored on the conductor as JSON, with its third point given
                // twice to the PlaneFrame constructor.
                onRoof.AddParameter("PlaneFrame", FOP_.PlaneFrame.Guid).Set(Newtonsoft.Json.JsonConvert.SerializeObject(new Models.PlaneFrame(roof[0], roof[1], roof[2], roof[2])));
                // Deleting the view leaves the stored view id pointing at nothing, and the holders
                // must still find the roof plane.
                doc.Delete(view.Id);
            });
            window.SelectedFamilySymbol_Naklon = sloped;
            picks.Clear();
            picks.Enqueue(onRoof);
            window.Apply();

            // The unit normal of the roof plane, so the dot product below measures each holder's
            // distance from the plane.
            var roofNormal = (roof[1] - roof[0]).CrossProduct(roof[2] - roof[0]).Normalize();
            Assert.Equal(new[] { 50, 50, 50 }, Instances(doc, sloped).Select(h => Math.Abs((h.Transform.Origin - roof[0]).DotProduct(roofNormal)).FeetIntoMM()));
        }

        [Fact]
        public void Turning_a_conductors_holders_or_one_holder_turns_them_about_the_conductor_and_a_compensator_about_its_axis()
        {
            var doc = new Document();
            var holder = AddHolder(doc);
            var conductor = AddConductor(doc, 5000);
            var other = AddConductor(doc, 2000, y: 1000);
            var compensatorType = AddFitting(doc, "Компенсатор");
            var picks = Host.Open(doc).ActiveUIDocument!.Selection.Picks;
            var placing = new View_ВставкаДержателей_DC();
            // The placing window is used with its default settings; the assertions below show four
            // holders on the 5000 mm conductor and two on the 2000 mm one.
            picks.Enqueue(conductor);
            placing.Apply();
            picks.Enqueue(other);
            placing.Apply();
            FamilyInstance compensator = null!;
            Host.Change(doc, () =>
            {
                compensatorType.Activate();
                compensator = doc.Create.NewFamilyInstance(new XYZ(2, 3, 4), compensatorType, null!, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                // The compensator is turned 90° about a vertical line through its origin, which
                // Action2 then works from.
                ElementTransformUtils.RotateElement(doc, compensator.Id, Line.CreateBound(new XYZ(2, 3, 4), new XYZ(2, 3, 5)), Math.PI / 2);
            });
            var holders = Instances(doc, holder);
            var before = holders.ToDictionary(h => h, h => h.Transform.Origin);

            var window = new View_ПоворотДержателей_DC();
            picks.Enqueue(conductor);
            window.Action();

            Assert.All(holders, h => Assert.True(h.Transform.Origin.IsAlmostEqualTo(before[h])));
            // Turning by conductor sets BasisX to Y on the picked conductor's four holders only,
            // leaving the other conductor's two holders unchanged.
            Assert.Equal(4, holders.Count(h => h.Transform.BasisX.IsAlmostEqualTo(XYZ.BasisY)));
            Assert.Equal(2, holders.Count(h => h.Transform.BasisX.IsAlmostEqualTo(XYZ.BasisX)));

            window.CheckByOne = true;
            window.CheckTurnRight = true;
            window.TurnAngleText = "45";
            picks.Enqueue(conductor);
            // In one-by-one mode the conductor is picked first and then the holder to turn.
            picks.Enqueue(holders[0]);
            window.Action();
            // A 45° turn to the right takes BasisX from Y to the diagonal (1,1,0).
            Assert.True(holders[0].Transform.BasisX.IsAlmostEqualTo(new XYZ(1, 1, 0).Normalize()));
            Assert.Equal(3, holders.Count(h => h.Transform.BasisX.IsAlmostEqualTo(XYZ.BasisY)));

            var ends = compensator.MEPModel.ConnectorManager!.Connectors.Cast<Connector>().Select(c => c.Origin).ToArray();
            picks.Enqueue(compensator);
            window.Action2();
            Assert.Empty(picks);
            // Turning about its own axis keeps both connector ends in place, while its BasisY ends
            // up vertical.
            Assert.Equal(ends, compensator.MEPModel.ConnectorManager!.Connectors.Cast<Connector>().Select(c => c.Origin), (a, b) => a.IsAlmostEqualTo(b));
            Assert.True(compensator.Transform.BasisY.IsAlmostEqualTo(XYZ.BasisZ) || compensator.Transform.BasisY.IsAlmostEqualTo(-XYZ.BasisZ));
        }

        /// <summary>
        /// Elevation −3000 places the conductor below zero, showing that the split follows the
        /// conductor's real height.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(-3000)]
        public void Compensators_are_found_by_name_and_set_into_the_picked_conductor_at_the_spacing_joined_to_its_pieces(double elevation)
        {
            var doc = new Document();
            // A right-angle family whose name also contains the compensator text, which the window
            // is expected not to choose.
            AddFitting(doc, "Отвод_Компенсатор_МС", straight: false);
            var compensatorType = AddFitting(doc, "Veltetec_Компенсатор_МС");
            doc.Add(new Element { Category = Category.GetCategory(doc, BuiltInCategory.OST_DuctSystem) });
            var conductor = AddConductor(doc, 9000, elevation: elevation);
            var picks = Host.Open(doc).ActiveUIDocument!.Selection.Picks;
            List<Duct> Pieces() => Host.All<Duct>(doc);

            var window = new View_ВставкаКомпенсатора_DC();
            Assert.Equal(compensatorType.Family, window.CompensatorFamily);
            // The single type is listed with its connector spacing, 100 mm, taken from the
            // fitting's two ends.
            Assert.Equal((compensatorType, "100"), (Assert.Single(window.FamilySymbols), window.DistanceBtwConnectorsMMText));

            window.DistanceBtwFittingsMMText = "3000";
            // With no pick queued, Action leaves the conductor whole.
            window.Action();
            Assert.Equal(conductor, Assert.Single(Pieces()));

            picks.Enqueue(conductor);
            window.Action();

            Assert.Null(doc.GetElement(conductor.Id));
            var pieces = Pieces();
            // Compensators at 3000 and 6000 each take up 100 mm, so the pieces stop 50 mm on
            // either side: 0–2950, 3050–5950 and 6050–9000.
            Assert.Equal(new[] { (0, 2950), (3050, 5950), (6050, 9000) }, pieces.Select(p => ((LocationCurve)p.Location!).Curve).Select(c => (c.GetEndPoint(0).X.FeetIntoMM(), c.GetEndPoint(1).X.FeetIntoMM())));
            var compensators = Instances(doc, compensatorType);
            Assert.Equal(new[] { 3000, 6000 }, compensators.Select(c => c.Transform.Origin.X.FeetIntoMM()));
            // Each compensator sits on the conductor's line: Y = 0 and Z = elevation + 3000 mm.
            Assert.All(compensators, c => Assert.True(c.Transform.Origin.IsAlmostEqualTo(new XYZ(c.Transform.Origin.X, 0, Mm(elevation + 3000)))));
            Assert.All(compensators, c => Assert.Equal(conductor.Id.Value, c.get_Parameter(FOP_.Id_проводника.Guid)!.AsInteger()));
            var ends = pieces.SelectMany(p => p.ConnectorManager.Connectors.Cast<Connector>()).ToArray();
            // Each compensator connector joins exactly one piece end, so no gap and no doubled
            // joint is left.
            Assert.All(compensators.SelectMany(c => c.MEPModel.ConnectorManager!.Connectors.Cast<Connector>()), c => Assert.Single(ends, e => e.IsConnectedTo(c)));

            // A conductor shorter than 1000 mm is not split, and it stays.
            var shortConductor = AddConductor(doc, 800, y: 2000);
            picks.Enqueue(shortConductor);
            window.Action();
            Assert.Equal(shortConductor, doc.GetElement(shortConductor.Id));
        }
    }
}
