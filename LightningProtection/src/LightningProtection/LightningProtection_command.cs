/*
 * Builds conductors as Revit duct segments inside an outline that the user draws as a filled
 * region. Execute checks for the saved conductor type and makes it the default duct type. It reads
 * the saved height and grid steps into fields, posts Revit's filled-region tool and subscribes two
 * handlers, because the region exists only after Execute returns. Application_DocumentChanged
 * stores the added FilledRegion in FRegion, and the monitor's CommandEnded lambda then calls
 * Uiapp_Idling, which measures the region, lays a grid over it, places outline and grid conductors
 * with elbows, tees and crosses, tags them and deletes the region, all in one transaction group.
 * OnCommandEnded runs the same pipeline keyed on another saved type name.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using DelaunatorSharp;
using LightningProtection.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;


namespace LightningProtection
{
    /// <summary>
    /// Manual transaction mode means the command opens every transaction itself: Execute opens one
    /// to set the default type, and the build methods open a group with several inner transactions.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    public class ExCom_02_ПроводникиПоКонтуруЗаземления : Autodesk.Revit.UI.IExternalCommand
    {
        /// <summary>
        /// Both flags start true and are only ever switched off in Execute. They are not reset
        /// between runs of the same instance.
        /// </summary>
        private bool make_vert_conductors { get; set; } = true;
        private bool make_horiz_conductors { get; set; } = true;

        /// <summary>
        /// Set once in Execute and read by the build as the Z offset applied to every conductor. It
        /// is also passed to GetNetLines, so grid clipping works at the same height as the lifted
        /// outline conductors.
        /// </summary>
        private double conductor_height { get; set; }
        /// <summary>
        /// Spacing used to split the left and right box sides (line_03 and line_04). In a plan
        /// these split points become the ends of the lines that run across the box in X.
        /// </summary>
        private double conductor_step_vert { get; set; }
        /// <summary>
        /// Spacing used to split the top and bottom box sides (line_01 and line_02). In a plan
        /// these split points become the ends of the lines that run across the box in Y.
        /// </summary>
        private double conductor_step_horiz { get; set; }
        /// <summary>
        /// This is set by the DocumentChanged handler when the posted FilledRegion command adds a
        /// region. It stays null if the user cancels, and in that case the command-ended handler
        /// does nothing.
        /// </summary>
        private FilledRegion FRegion { get; set; }

        /// <summary>
        /// Execute creates no geometry itself: every path returns Succeeded, and the conductors are
        /// built later by a handler once the user finishes or cancels the posted region command.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet)
        {
            // If the licence check fails, the command returns Succeeded, so Revit shows no error.
            if (AppMain.Expired()) return Result.Succeeded;
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            // The build handlers read ActiveUIDocument again when they run, so they work in
            // whichever document is active when the region command ends, not necessarily this one.
            Document doc = uidoc.Document;

            var duct_type = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_DuctSystem).ToArray().FirstOrDefault();
            // Starting at null means an exception inside the lookup leaves the variable null,
            // which then leads to the warning dialog and an early return.
            DuctType ductType = null;
            try
            {
                // The lookup is by saved name. Any exception, for example from the saved-name
                // getter, is swallowed and counted as "not found".
                ductType = new FilteredElementCollector(doc)
                    .OfClass(typeof(DuctType))
                    .Cast<DuctType>()
                    .ToArray().Where(a => a.Name.Equals(GlobalParameters.GetSavedCurrentDuctType_Заземление_Name(doc))).FirstOrDefault();
            }
            catch
            {

            }

            // Without the grounding conductor type the command stops before posting the region
            // tool. The return is Succeeded, so no Revit failure message appears.
            if (ductType == null)
            {
                // The dialog text says, in Russian, that the conductor type needed for the build
                // was not found and must be loaded and set as the default.
                TaskDialog mainDialog = new TaskDialog("Внимание!")
                {
                    MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                    MainInstruction = $"В проекте не обнаружен необходимый для построения тип проводника",
                    MainContent = $"Необходимо загрузить тип проводника в проект и установить проводник по умолчанию",
                    CommonButtons = TaskDialogCommonButtons.Close,
                    DefaultButton = TaskDialogResult.Close
                };
                // Show blocks until the user closes the dialog; whichever button is pressed, the
                // command then ends with Succeeded.
                TaskDialogResult res = mainDialog.Show();
                return Result.Succeeded;
            }

            if (ductType != null)
            {
                // The chosen type name is logged before the transaction so that a later failure
                // can be matched to the type that was in use.
                AppMain.LoggerShow($"ductType (проводник по умолчанию): {ductType.Name}", null);
                // This transaction is committed on its own, before the posted command and outside
                // the later transaction group, so it is a separate undo step from the conductors.
                using (Transaction trans_2 = new Transaction(doc, "установить тип воздуховода"))
                {
                    trans_2.Start();
                    try
                    {
                        AppMain.LoggerShow($"транзакция установить тип воздуховода", null);
                        // Duct.Create needs a valid default duct type, so the saved type is made
                        // the default before any conductor is placed.
                        doc.SetDefaultElementTypeId(ElementTypeGroup.DuctType, ductType.Id);
                        // чтобы заработало создание проводников меняем тип воздуховода по умолчанию
                        trans_2.Commit();
                    }
                    catch (Exception ex)
                    {
                        // The full exception text goes to the logger, and the rollback that
                        // follows leaves the previous default duct type in place.
                        AppMain.LoggerShow(ex.ToString(), null);
                        // If this fails, the command still goes on to post the region tool, using
                        // whatever default type was already set.
                        trans_2.RollBack();
                    }
                }
            }


            // Saved values are in millimetres and are converted to feet, the internal units of the
            // Revit API.
            conductor_height = GlobalParameters.GetSavedDuctHeightAboveLevel(doc).MMIntoFeet();
            // Both steps, like the height, are read fresh from the saved settings on every run, so
            // a change to those settings takes effect on the next run of the command.
            conductor_step_vert = GlobalParameters.GetSavedVerticalStep(doc).MMIntoFeet();
            conductor_step_horiz = GlobalParameters.GetSavedHorizontalStep(doc).MMIntoFeet();

            // In a section the outline already lies in the section plane, so no vertical offset is
            // applied.
            if (uidoc.ActiveView is ViewSection) conductor_height = 0;

            // A zero vertical step turns off the horizontal conductors, and a zero horizontal step
            // turns off the vertical ones. The flags are named after the conductor direction, not
            // the step direction.
            if (conductor_step_vert == 0) make_horiz_conductors = false;
            if (conductor_step_horiz == 0) make_vert_conductors = false;

            // If anything in this block throws, the exception is only logged and Execute still
            // returns Succeeded, so Revit shows no error.
            try
            {
                // The order matters. The monitor and the DocumentChanged handler must be attached
                // before the posted FilledRegion command runs, because that command only starts
                // after Execute returns.
                RevitCommandEndedMonitor monitor = new RevitCommandEndedMonitor(uiapp);
                // The lambda ignores the monitor's own sender and arguments and passes the
                // monitor's UI application as sender with null arguments. That makes
                // Uiapp_Idling's cast to UIApplication succeed, and its event arguments are never
                // read.
                monitor.CommandEnded += (sender, e) => Uiapp_Idling(monitor._revitUiApplication, null);
                // The id of Revit's built-in filled-region tool is looked up by its postable enum
                // value instead of by a command name.
                RevitCommandId commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.FilledRegion);
                // PostCommand only queues the tool. If it throws, the DocumentChanged subscription
                // below is skipped, FRegion stays null, and the later handler builds nothing.
                uidoc.Application.PostCommand(commandId);
                // This handler removes itself on the first change it sees, so it only records
                // regions from the first document change after the command.
                uiapp.Application.DocumentChanged += Application_DocumentChanged;
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString(), null);
            }

            // Revit runs the posted filled-region tool only after this return, which is why all
            // the building happens in event handlers.
            return Result.Succeeded;
        }

        /// <summary>
        /// Runs when the posted region command ends. It builds lightning-protection conductors from
        /// FRegion, all inside one transaction group so the work undoes as a single step.
        /// </summary>
        private void OnCommandEnded(object sender, EventArgs e)
        {
            // Two log entries record that the handler ran and which sender type arrived, which
            // helps trace a build that did not happen.
            AppMain.LoggerShow("запуск OnCommandEnded", null);
            AppMain.LoggerShow(sender?.GetType().Name ?? "sender is null");
            // Any sender that is not a RevitCommandEndedMonitor, including null, makes the whole
            // method do nothing.
            var monitor = sender as RevitCommandEndedMonitor;
            if (monitor != null)
            {
                // The monitor's UI application is used to reach the active document at the moment
                // the command ended.
                var uiapp = monitor._revitUiApplication;

                // When FRegion is null no transaction group is opened, so a cancelled region tool
                // leaves no empty undo item.
                if (FRegion != null)
                {
                    UIDocument uidoc = uiapp.ActiveUIDocument;
                    Document doc = uidoc.Document;

                    // Assimilate at the end merges all the inner transactions, including the
                    // rotations, into one undo item.
                    using (var group1 = new TransactionGroup(doc, "‡‡ создать проводники молниезащиты по контуру"))
                    {
                        // Every transaction opened below is nested in this group until Assimilate
                        // at the end.
                        group1.Start();

                        // The view type picks the branch. For a view that is neither a ViewPlan
                        // nor a ViewSection, both point lists stay empty.
                        View view = uidoc.ActiveView;
                        // points_op receives the two upper corners and points_ro the two lower
                        // ones, and both lists are read later only at indexes 0 and 1.
                        List<XYZ> points_op = new List<XYZ>();
                        List<XYZ> points_ro = new List<XYZ>();

                        if (view is ViewPlan)
                        {
                            // get_BoundingBox(null) returns the model-space box of the region, not
                            // a box clipped to any view.
                            BoundingBoxXYZ r = FRegion.get_BoundingBox(null);
                            // In a plan the box is used as is. op holds the top-left and top-right
                            // corners, and ro holds the bottom-left and bottom-right, each pushed
                            // out by 20 mm in XY.
                            XYZ p1_1 = new XYZ(r.Min.X, r.Max.Y, r.Max.Z) + new XYZ(-20.MMIntoFeet(), 20.MMIntoFeet(), 0);
                            XYZ p1_2 = r.Max + new XYZ(20.MMIntoFeet(), 20.MMIntoFeet(), 0);
                            XYZ p1_3 = r.Min + new XYZ(-20.MMIntoFeet(), -20.MMIntoFeet(), 0);
                            XYZ p1_4 = new XYZ(r.Max.X, r.Min.Y, r.Min.Z) + new XYZ(20.MMIntoFeet(), -20.MMIntoFeet(), 0);
                            // Example: for a box from (0,0,0) to (10,6,0) ft with d the 20 mm
                            // offset, op becomes (−d,6+d,0) and (10+d,6+d,0), and ro becomes
                            // (−d,−d,0) and (10+d,−d,0). Each list is ordered left to right.
                            points_op.Add(p1_1);
                            points_op.Add(p1_2);
                            points_ro.Add(p1_3);
                            points_ro.Add(p1_4);
                        }
                        else if (view is ViewSection)
                        {
                            // Section views take a round trip: the region is rotated flat, its
                            // bounding box is measured, and the box corners are rotated back. The
                            // region is rotated back at the end, so it ends where it started.
                            AppMain.LoggerShow($"вид ViewSection", null);

                            // Both angles are read in radians, as the logs that convert them to
                            // degrees show. The same two values drive the two forward rotations,
                            // the two point inversions and the two rotations back, so they must
                            // stay unchanged across this block.
                            double PerpendicularRotationAngle = view.GetAngleToBasicY();
                            double verticalRotationAngle = view.GetAngleToBasicZ();
                            AppMain.LoggerShow($"rotationAngle (угол поворота вида в плоскости XY к оси Y): {Math.Round(PerpendicularRotationAngle.RadiansToDegrees(), 2)}", null);
                            AppMain.LoggerShow($"rotationAngleZ (угол поворота вида к плоскости XY): {Math.Round(verticalRotationAngle.RadiansToDegrees(), 2)}", null);

                            // HowtToAdd starts true, so the first crop edge goes to Borders_op and
                            // the edges then alternate between the two lists.
                            List<Line> Borders_op = new List<Line>();
                            List<Line> Borders_ro = new List<Line>();
                            bool HowtToAdd = true;

                            // The crop-shape manager is used here only to fill the two border
                            // lists; the corner points below come from the region's bounding box.
                            var s = view.GetCropRegionShapeManager();
                            if (s != null)
                            {
                                // The annotation crop shape is only a fallback: it is replaced
                                // whenever GetCropShape returns at least one loop.
                                CurveLoop curveloop = s.GetAnnotationCropShape();
                                IList<CurveLoop> curveloopList = s.GetCropShape();

                                if (curveloopList != null && curveloopList.Count > 0)
                                {
                                    curveloop = curveloopList.First();
                                }

                                if (curveloop != null)
                                {
                                    foreach (Curve c in curveloop)
                                    {
                                        // An edge that is not a Line casts to null, and that null
                                        // is still added to a list, so the alternation keeps in
                                        // step with the edge order.
                                        Line a = c as Line;
                                        // The crop-loop edges are handed out alternately to op and
                                        // ro. For a four-edge rectangle this gives two opposite
                                        // sides in each list.
                                        if (HowtToAdd)
                                        {
                                            Borders_op.Add(a);
                                            HowtToAdd = false;
                                        }
                                        else
                                        {
                                            Borders_ro.Add(a);
                                            HowtToAdd = true;
                                        }
                                    }
                                }

                                // Only the order of the ro pair is worked out here. The result
                                // goes into locals and is not used afterwards.
                                if (Borders_ro.Count == 2)
                                {
                                    Line temp_1 = Borders_ro[0];
                                    Line temp_2 = Borders_ro[1];
                                    if (Borders_ro[1].GetEndPoint(0).Z > Borders_ro[0].GetEndPoint(1).Z)
                                    {
                                        temp_1 = Borders_ro[1];
                                        temp_2 = Borders_ro[0];
                                    }
                                }
                            }
                            // The origin of the first boundary loop's plane is the single pivot
                            // for all four region rotations and both inverse point transforms,
                            // which is what lets the round trip close on the original position.
                            XYZ rotationPoint = FRegion.GetBoundaries().FirstOrDefault().GetPlane().Origin;
                            AppMain.LoggerShow($"rotationPoint (точка вращения контура): {rotationPoint.Print()}", null);
                            // The rotation axis is a 0.1 ft segment from rotationPoint straight
                            // up; only its position and direction matter, not its length.
                            using (Transaction tr = new Transaction(doc, "rotate 1"))
                            {
                                tr.Start();
                                AppMain.LoggerShow($"транзакция rotate 1 (поворот в плоскости XY на - {Math.Round(PerpendicularRotationAngle.RadiansToDegrees(), 2)})", null);
                                // The first rotation turns the region about a vertical axis
                                // through its boundary-plane origin by minus the view's angle to
                                // Y. Angles of 0.0001 rad or less are skipped, so a view already
                                // aligned is left alone.
                                if (Math.Abs(PerpendicularRotationAngle) > 0.0001) ElementTransformUtils.RotateElement(doc, FRegion.Id, Line.CreateBound(rotationPoint, rotationPoint + new XYZ(0, 0, 0.1)), -PerpendicularRotationAngle);
                                tr.Commit();
                            }
                            // The axis runs along +X through rotationPoint, so rotation 2 tilts
                            // the region about a horizontal line.
                            using (Transaction tr = new Transaction(doc, "rotate 2"))
                            {
                                tr.Start();
                                AppMain.LoggerShow($"транзакция rotate 2 (поворот к плоскости XY на {Math.Round(Math.Round(verticalRotationAngle.RadiansToDegrees(), 2))})", null);
                                // The second rotation turns the region about the X axis by the
                                // view's angle to Z. The aim is to lay the region flat before its
                                // bounding box is read.
                                if (Math.Abs(verticalRotationAngle) > 0.0001) ElementTransformUtils.RotateElement(doc, FRegion.Id, Line.CreateBound(rotationPoint, rotationPoint + new XYZ(0.1, 0, 0)), verticalRotationAngle);
                                tr.Commit();
                            }

                            // Read only after both rotations have committed, so this box is
                            // measured in the rotated frame and is not the world-aligned box of
                            // the region as drawn.
                            BoundingBoxXYZ r = FRegion.get_BoundingBox(null);
                            // regionCenter is the midpoint of the rotated box and serves only as
                            // the pivot for the 180° turn below.
                            XYZ regionCenter = (r.Min + r.Max) / 2;
                            // The box corners are pushed out by 20 mm, so the outermost grid lines
                            // sit just beyond the region and cut its outline instead of running
                            // along it.
                            XYZ p1_1 = new XYZ(r.Min.X, r.Max.Y, r.Max.Z) + new XYZ(-20.MMIntoFeet(), 20.MMIntoFeet(), 0);
                            XYZ p1_2 = r.Max + new XYZ(20.MMIntoFeet(), 20.MMIntoFeet(), 0);
                            XYZ p1_3 = r.Min + new XYZ(-20.MMIntoFeet(), -20.MMIntoFeet(), 0);
                            XYZ p1_4 = new XYZ(r.Max.X, r.Min.Y, r.Min.Z) + new XYZ(20.MMIntoFeet(), -20.MMIntoFeet(), 0);
                            // These four corners lie in the rotated frame and are meaningless in
                            // world space until the inverse transforms below are applied.
                            points_op.Add(p1_1);
                            points_op.Add(p1_2);
                            points_ro.Add(p1_3);
                            points_ro.Add(p1_4);


                            // Example: with centre (5,3) and corner (−d,6+d), the 180° turn about
                            // the vertical axis gives (10+d,−d); Z is unchanged. So the first op
                            // point lands where the second ro point was, and the second op point
                            // lands where the first ro point was.
                            List<XYZ> p0_points_op = new List<XYZ>();
                            List<XYZ> p0_points_ro = new List<XYZ>();
                            // Every corner is rotated 180° about a vertical axis through the box
                            // centre before the two rotations are undone. This swaps the op and ro
                            // pairs diagonally.
                            Line reverseLine = Line.CreateBound(regionCenter, regionCenter + new XYZ(0, 0, 0.1));
                            foreach (var item in points_op)
                            {
                                // The same transform is rebuilt for each point, so each point gets
                                // an identical rotation to building it once.
                                var Xform_1 = Transform.CreateRotationAtPoint(reverseLine.Direction, Math.PI, regionCenter);
                                var res = Xform_1.OfPoint(item);
                                p0_points_op.Add(res);
                            }
                            foreach (var item in points_ro)
                            {
                                var Xform_1 = Transform.CreateRotationAtPoint(reverseLine.Direction, Math.PI, regionCenter);
                                var res = Xform_1.OfPoint(item);
                                p0_points_ro.Add(res);
                            }

                            List<XYZ> p1_points_op = new List<XYZ>();
                            List<XYZ> p1_points_ro = new List<XYZ>();
                            // perpendicularLine matches the axis of rotation 2 so that the inverse
                            // turns the points about exactly the same line.
                            Line perpendicularLine = Line.CreateBound(rotationPoint, rotationPoint + new XYZ(0.1, 0, 0));
                            foreach (var item in p0_points_op)
                            {
                                // Points are turned back only when the vertical angle exceeds
                                // 0.0001, as rotation 2 was; otherwise they are kept as they are.
                                if (Math.Abs(verticalRotationAngle) > 0.0001)
                                {
                                    // This undoes rotation 2. It uses the same axis and point,
                                    // with the sign reversed.
                                    var Xform_1 = Transform.CreateRotationAtPoint(perpendicularLine.Direction, (-1 * verticalRotationAngle), rotationPoint);
                                    var res = Xform_1.OfPoint(item);
                                    p1_points_op.Add(res);
                                }
                                else p1_points_op.Add(item);
                            }
                            foreach (var item in p0_points_ro)
                            {
                                if (Math.Abs(verticalRotationAngle) > 0.0001)
                                {
                                    var Xform_1 = Transform.CreateRotationAtPoint(perpendicularLine.Direction, (-1 * verticalRotationAngle), rotationPoint);
                                    var res = Xform_1.OfPoint(item);
                                    p1_points_ro.Add(res);
                                }
                                else p1_points_ro.Add(item);
                            }

                            List<XYZ> p_points_op = new List<XYZ>();
                            List<XYZ> p_points_ro = new List<XYZ>();
                            // zAxisLine is a vertical line through rotationPoint, matching the
                            // axis of rotation 1.
                            Line zAxisLine = Line.CreateBound(rotationPoint, rotationPoint + new XYZ(0, 0, 0.1));
                            foreach (var item in p1_points_op)
                            {
                                // The same applies to the in-plane angle: with a zero angle the
                                // points are kept as they are.
                                if (Math.Abs(PerpendicularRotationAngle) > 0.0001)
                                {
                                    // This undoes rotation 1 with the opposite sign. The inverse
                                    // steps run in reverse order: first the tilt, then the
                                    // in-plane turn.
                                    var Xform_1 = Transform.CreateRotationAtPoint(zAxisLine.Direction, (PerpendicularRotationAngle), rotationPoint);
                                    var res = Xform_1.OfPoint(item);
                                    p_points_op.Add(res);
                                }
                                else p_points_op.Add(item);
                            }
                            foreach (var item in p1_points_ro)
                            {
                                if (Math.Abs(PerpendicularRotationAngle) > 0.0001)
                                {
                                    var Xform_1 = Transform.CreateRotationAtPoint(zAxisLine.Direction, (PerpendicularRotationAngle), rotationPoint);
                                    var res = Xform_1.OfPoint(item);
                                    p_points_ro.Add(res);
                                }
                                else p_points_ro.Add(item);
                            }


                            // The original lists are refilled with the world-space results, so the
                            // code after this branch reads the same two lists for plans and
                            // sections.
                            points_op.Clear();
                            points_ro.Clear();

                            foreach (var item in p_points_op)
                            {
                                points_op.Add(item);
                            }
                            foreach (var item in p_points_ro)
                            {
                                points_ro.Add(item);
                            }

                            // The region goes back in reverse order, vertical first and then
                            // in-plane, so it returns to where the user drew it.
                            using (Transaction tr = new Transaction(doc, "rotate -2"))
                            {
                                tr.Start();
                                AppMain.LoggerShow($"транзакция rotate -2 (поворот от плоскости XY на - {Math.Round(verticalRotationAngle.RadiansToDegrees(), 2)})", null);
                                if (Math.Abs(verticalRotationAngle) > 0.0001) ElementTransformUtils.RotateElement(doc, FRegion.Id, Line.CreateBound(rotationPoint, rotationPoint + new XYZ(0.1, 0, 0)), -verticalRotationAngle);
                                tr.Commit();
                            }

                            // After this step the region is back where it was drawn. It is deleted
                            // at the end of the build, so restoring it matters for the model only
                            // if that delete fails.
                            using (Transaction tr = new Transaction(doc, "rotate -1"))
                            {
                                tr.Start();
                                AppMain.LoggerShow($"транзакция rotate -1 (поворот в плоскости XY на {Math.Round(PerpendicularRotationAngle.RadiansToDegrees(), 2)})", null);
                                if (Math.Abs(PerpendicularRotationAngle) > 0.0001) ElementTransformUtils.RotateElement(doc, FRegion.Id, Line.CreateBound(rotationPoint, rotationPoint + new XYZ(0, 0, 0.1)), PerpendicularRotationAngle);
                                tr.Commit();
                            }
                        }

                        // In a plan, index 0 is the left corner and index 1 the right one. In a
                        // section, the 180° turn reverses that order in the rotated frame.
                        XYZ[] box_points_op = points_op.ToArray();
                        XYZ[] box_points_ro = points_ro.ToArray();

                        // This throws an index exception if op or ro has fewer than two points,
                        // for example in a view that is neither a plan nor a section.
                        PlaneFrame planeFrame = new PlaneFrame(box_points_ro[0], box_points_op[0], box_points_op[1], box_points_ro[1]);

                        // Failures inside this block are caught by the outer catch, and Assimilate
                        // still runs afterwards.
                        try
                        {
                            // The first duct system element found is used as the system for every
                            // conductor. If none exists, duct_base is null and the outer catch
                            // logs the failure.
                            Element duct_base = new FilteredElementCollector(doc)
                                .OfCategory(BuiltInCategory.OST_DuctSystem).ToArray().FirstOrDefault();

                            // This lookup uses the lightning-protection saved name, not the
                            // grounding name that Execute checked and set as default.
                            DuctType ductType = null;
                            try
                            {
                                ductType = new FilteredElementCollector(doc)
                                    .OfClass(typeof(DuctType))
                                    .Cast<DuctType>()
                                    .ToArray().Where(a => a.Name.Equals(GlobalParameters.GetSavedCurrentDuctType_Молниезащита_Name(doc))).FirstOrDefault();
                            }
                            catch
                            {

                            }

                            // When the saved type is missing, the first duct type in the project
                            // is used. In that case the size parameters below are not written to
                            // the conductors.
                            bool NewDuctType = ductType == null;
                            // If the project has no duct types at all, ductType stays null, the
                            // first LookupParameter call throws, the outer catch logs it, and
                            // nothing is built or deleted.
                            if (ductType == null)
                            {
                                ductType = new FilteredElementCollector(doc)
                                .OfClass(typeof(DuctType))
                                .Cast<DuctType>().ToArray().FirstOrDefault(); ;
                            }

                            // In a section, GenLevel is null, so the first level found in the
                            // project is used.
                            Level level = uidoc.Document.ActiveView.GenLevel;
                            if (level == null)
                            {
                                // The fallback is whichever Level the collector yields first,
                                // which need not be the level nearest the region.
                                level = new FilteredElementCollector(doc)
                                    .OfClass(typeof(Level))
                                    .ToArray().FirstOrDefault() as Level;
                            }

                            // Size comes from the type's ADSK parameters. If a value is missing or
                            // under 1 mm, it falls back to 10 × 10 mm rectangular and 8 mm round.
                            double width = ductType.LookupParameter("ADSK_Размер_Ширина")?.AsDouble() ?? 10.MMIntoFeet();
                            double height = ductType.LookupParameter("ADSK_Размер_Высота")?.AsDouble() ?? 10.MMIntoFeet();
                            double diameter = ductType.LookupParameter("ADSK_Размер_Диаметр")?.AsDouble() ?? 8.MMIntoFeet();

                            // Example: a width parameter that exists but holds 0 passes the ??
                            // step as 0, fails the 1 mm test and becomes 10 mm. A missing
                            // parameter gets 10 mm straight from ??.
                            if (width < 1.MMIntoFeet())
                            {
                                width = 10.MMIntoFeet();
                            }
                            if (height < 1.MMIntoFeet())
                            {
                                height = 10.MMIntoFeet();
                            }
                            if (diameter < 1.MMIntoFeet())
                            {
                                diameter = 8.MMIntoFeet();
                            }

                            // The boundaries are read after the region has been rotated back, so
                            // they are in the drawn position. They are used both for the outline
                            // conductors and to clip the grid.
                            IList<CurveLoop> curveloopList = FRegion.GetBoundaries();

                            // elements_01 collects the outline conductors and elements_02 the grid
                            // conductors; the elbow pass reads only the first list, and the tee
                            // and cross pass reads both.
                            List<Duct> elements_01 = new List<Duct>();
                            List<Duct> elements_02 = new List<Duct>();

                            // The op and ro sides are each split at the horizontal step. Pairing
                            // the points index by index gives lines across the box, so both
                            // GetPoints calls must return equal-length arrays.
                            Line line_01 = Line.CreateBound(box_points_op[0], box_points_op[1]);
                            Line line_02 = Line.CreateBound(box_points_ro[0], box_points_ro[1]);

                            XYZ[] points_01_01 = CommonLibrary.GetPoints(line_01, conductor_step_horiz);
                            XYZ[] points_01_02 = CommonLibrary.GetPoints(line_02, conductor_step_horiz);

                            // In a plan, line_03 is the left side and line_04 the right side, both
                            // running from the top corner to the bottom corner.
                            Line line_03 = Line.CreateBound(box_points_op[0], box_points_ro[0]);
                            Line line_04 = Line.CreateBound(box_points_op[1], box_points_ro[1]);

                            // The left and right sides are split at the vertical step to give the
                            // other set of grid lines.
                            XYZ[] points_02_01 = CommonLibrary.GetPoints(line_03, conductor_step_vert);
                            XYZ[] points_02_02 = CommonLibrary.GetPoints(line_04, conductor_step_vert);

                            // Each line joins a split point on the upper side to the matching
                            // point on the lower side, so in a plan these run across the box in Y
                            // and are spaced by conductor_step_horiz. The lines built next run
                            // across in X and are spaced by conductor_step_vert.
                            List<Line> lines_02 = new List<Line>();
                            for (int i = 0; i < points_01_01.Length; i++)
                            {
                                Line line = Line.CreateBound(points_01_01[i], points_01_02[i]);
                                lines_02.Add(line);
                            }

                            List<Line> lines_04 = new List<Line>();
                            for (int i = 0; i < points_02_01.Length; i++)
                            {
                                Line line = Line.CreateBound(points_02_01[i], points_02_02[i]);
                                lines_04.Add(line);
                            }

                            // A single list serves the whole tee and cross pass, so a junction
                            // fitted from one conductor end is recognised when another end at the
                            // same point comes up.
                            List<XYZ> p_points = new List<XYZ>();

                            // The outline conductors get their own transaction, so they are
                            // committed before the elbow pass reads their connectors.
                            using (Transaction transaction = new Transaction(doc, TransactName.RegionBoundaryCreate))
                            {
                                transaction.Start();
                                try
                                {
                                    // j counts loops, so only the first loop is stored as the
                                    // reference; on the first pass that loop is tested against
                                    // itself.
                                    int j = 0;
                                    CurveLoop curveloop = null;
                                    foreach (var curveLoop in curveloopList)
                                    {
                                        if (j == 0)
                                        {
                                            curveloop = curveLoop;
                                        }
                                        // The first loop is taken as the outer boundary. Other
                                        // loops are traced only if IsInsideOfCurveLoop accepts
                                        // them against that first loop.
                                        if (CommonLibrary.IsInsideOfCurveLoop(curveLoop, curveloop))
                                        {
                                            foreach (Curve curve in curveLoop)
                                            {
                                                // Each outline curve is cut where grid lines cross
                                                // it. Every piece becomes its own conductor, which
                                                // leaves free ends for tees and crosses to join
                                                // later.
                                                var points = CommonLibrary.GetPointsFromCurveDividedByLines(curve, lines_02, lines_04);
                                                // A list of n points gives n − 1 conductors, each
                                                // from points[k − 1] to points[k]. A list with one
                                                // point or none gives no conductor for that curve.
                                                for (int k = 1; k < points.Count; k++)
                                                {
                                                    // Duct.Create with two points makes a straight
                                                    // segment, so an arc in the outline becomes straight
                                                    // chords between its split points. There is no try
                                                    // around this call, so one failure skips the rest of
                                                    // the outline.
                                                    Duct duct = Duct.Create(doc, duct_base.Id, ductType.Id, level.Id, points[k - 1], points[k]);
                                                    // Conductors are created in the region's plane and
                                                    // then lifted by the saved height. With a height of
                                                    // zero there is no move at all.
                                                    if (conductor_height != 0)
                                                        ElementTransformUtils.MoveElement(doc, duct.Id, new XYZ(0, 0, conductor_height));
                                                    // Collecting the conductors here lets the parameter
                                                    // step, the elbow pass, grid clipping and the tee
                                                    // and cross pass reach them without querying the
                                                    // document.
                                                    elements_01.Add(duct);
                                                }
                                            }
                                        }
                                        j += 1;
                                    }

                                    // The ?. skips any size parameter the conductor lacks, such as
                                    // diameter on a rectangular shape, so one loop suits both
                                    // shapes.
                                    foreach (Duct item in elements_01)
                                    {
                                        if (!NewDuctType) item.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.Set(width);
                                        if (!NewDuctType) item.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.Set(height);
                                        if (!NewDuctType) item.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.Set(diameter);
                                        // Each conductor is tagged with its view id and a JSON
                                        // PlaneFrame, so later commands can tie it back to this
                                        // view and box. A serialization failure leaves the frame
                                        // tag unset.
                                        item.get_Parameter(FOP_.Id_вида.Guid)?.Set((int)view.Id.GetValue());
                                        try
                                        {
                                            // The same PlaneFrame is serialized once per
                                            // conductor, and every conductor in the run gets an
                                            // identical string.
                                            string planeFrame_str = JsonConvert.SerializeObject(planeFrame);
                                            item.get_Parameter(FOP_.PlaneFrame.Guid)?.Set(planeFrame_str);
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A logged failure here ends the outline loop at that point,
                                    // but the conductors already created stay and go into the
                                    // commit.
                                    AppMain.LoggerShow(ex.ToString(), null);
                                }
                                // This commits even when an exception was logged, so a partly
                                // built outline is kept.
                                transaction.Commit();
                            }

                            // The elbow pass runs before any grid conductor exists, so only
                            // outline ends are candidates here.
                            using (Transaction transaction = new Transaction(doc, TransactName.CreateFittings))
                            {
                                transaction.Start();
                                try
                                {
                                    foreach (Duct item in elements_01)
                                    {
                                        // Conductors without a straight location curve are
                                        // skipped, because the connector checks below assume
                                        // straight pieces.
                                        LocationCurve curve = item.Location as LocationCurve;
                                        if (curve == null) continue;
                                        Line line = curve.Curve as Line;
                                        if (line == null) continue;
                                        XYZ xyz = line.Direction;

                                        try
                                        {
                                            // A straight conductor has a connector at each end,
                                            // and each free one is looked at separately.
                                            ConnectorManager connectorManager = item.ConnectorManager;
                                            ConnectorSet connectors = connectorManager.Connectors;
                                            foreach (Connector con in connectors)
                                            {
                                                // An end joined earlier in this loop, for example by
                                                // an elbow placed from the neighbouring conductor,
                                                // is skipped, so a corner is not joined twice.
                                                if (con.IsConnected)
                                                {
                                                    continue;
                                                }
                                                // Elbows join only free outline ends that lie within
                                                // 60 mm of each other and meet at a right angle,
                                                // within 0.0001 rad. Any other angle is left
                                                // unjoined.
                                                Connector con_other = CommonLibrary.GetConnector(con, elements_01, 60.MMIntoFeet());
                                                if (con_other == null) continue;
                                                if (con_other.IsConnected) continue;

                                                var r_001 = con_other.CoordinateSystem.BasisZ.IsAlmostEqualTo(-1 * con.CoordinateSystem.BasisZ);
                                                // AngleTo gives the angle between the two connector
                                                // directions, from 0 to π, and only this value
                                                // drives the elbow test.
                                                var r_002 = con_other.CoordinateSystem.BasisZ.AngleTo(con.CoordinateSystem.BasisZ);

                                                // Example: at a rectangle corner the free ends point
                                                // along (1,0,0) and (0,−1,0), so the angle is π/2
                                                // and an elbow is placed. Two collinear pieces cut
                                                // at a grid crossing face each other at π and stay
                                                // free for a tee later.
                                                if (Math.Abs(r_002 - Math.PI / 2) < 0.0001)
                                                {
                                                    try
                                                    {
                                                        // A failed elbow is logged and the loop moves on to
                                                        // the next connector, so one bad corner does not
                                                        // stop the others.
                                                        var fin = doc.Create.NewElbowFitting(con, con_other);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        AppMain.LoggerShow(ex.ToString(), null);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            AppMain.LoggerShow(ex.ToString(), null);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString(), null);
                                }
                                // This commits even after logged errors, so every elbow that was
                                // placed is kept.
                                transaction.Commit();
                            }


                            // Grid conductors are placed only after the outline conductors and
                            // elbows are committed, because GetNetLines receives the outline
                            // conductors.
                            using (Transaction transaction = new Transaction(doc, TransactName.RegionNetCreate))
                            {
                                transaction.Start();
                                try
                                {
                                    // The grid lines are clipped to the region and to the outline
                                    // already placed, at the same height, before conductors are
                                    // laid on them.
                                    List<Line> lines_01 = CommonLibrary.GetNetLines(curveloopList, lines_02, elements_01, conductor_height);
                                    List<Line> lines_02_02 = CommonLibrary.GetNetLines(curveloopList, lines_04, elements_01, conductor_height);

                                    foreach (Line item in lines_01)
                                    {
                                        // Lines in one direction are split only by the lines of
                                        // the other direction, so the crossings become segment
                                        // ends.
                                        var points = CommonLibrary.GetPointsFromCurveDividedByLines(item, new List<Line>(), lines_04);
                                        // The while loop walks consecutive point pairs in the same
                                        // way as the outline loop, giving one conductor per pair.
                                        int j = 1;
                                        while (j < points.Count)
                                        {
                                            try
                                            {
                                                // Unlike the outline loop, each grid segment has its
                                                // own try, so a failed segment is logged and skipped
                                                // while the rest are still built.
                                                Duct duct = Duct.Create(doc, duct_base.Id, ductType.Id, level.Id, points[j - 1], points[j]);
                                                // The lift matches the outline conductors, so grid
                                                // and outline ends meet at the same height for the
                                                // fitting pass.
                                                if (conductor_height != 0)
                                                    ElementTransformUtils.MoveElement(doc, duct.Id, new XYZ(0, 0, conductor_height));
                                                elements_02.Add(duct);
                                            }
                                            catch (Exception ex)
                                            {
                                                AppMain.LoggerShow(ex.ToString(), null);
                                            }

                                            j += 1;
                                        }
                                    }


                                    foreach (Line item in lines_02_02)
                                    {
                                        // The opposite grid set is split the other way round, so
                                        // every crossing gets ends from both directions.
                                        var points = CommonLibrary.GetPointsFromCurveDividedByLines(item, lines_02, new List<Line>());
                                        int j = 1;
                                        while (j < points.Count)
                                        {
                                            try
                                            {
                                                Duct duct = Duct.Create(doc, duct_base.Id, ductType.Id, level.Id, points[j - 1], points[j]);
                                                if (conductor_height != 0)
                                                    ElementTransformUtils.MoveElement(doc, duct.Id, new XYZ(0, 0, conductor_height));
                                                elements_02.Add(duct);
                                            }
                                            catch (Exception ex)
                                            {
                                                AppMain.LoggerShow(ex.ToString(), null);
                                            }

                                            j += 1;
                                        }
                                    }

                                    // Grid conductors get the same sizes and the same view and
                                    // frame tags as the outline conductors.
                                    foreach (Duct item in elements_02)
                                    {
                                        if (!NewDuctType) item.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.Set(width);
                                        if (!NewDuctType) item.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.Set(height);
                                        if (!NewDuctType) item.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.Set(diameter);
                                        item.get_Parameter(FOP_.Id_вида.Guid)?.Set((int)view.Id.GetValue());
                                        try
                                        {
                                            string planeFrame_str = JsonConvert.SerializeObject(planeFrame);
                                            item.get_Parameter(FOP_.PlaneFrame.Guid)?.Set(planeFrame_str);
                                        }
                                        catch
                                        {

                                        }
                                    }



                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString(), null);
                                }
                                // This commit keeps every grid conductor that was created, even if
                                // some segments failed and were logged.
                                transaction.Commit();
                            }


                            // This transaction has the same name as the elbow transaction and
                            // comes after the grid is committed, so the connectors of both sets
                            // can be read.
                            using (Transaction transaction = new Transaction(doc, TransactName.CreateFittings))
                            {
                                transaction.Start();
                                try
                                {
                                    // Tees and crosses look at outline and grid conductors
                                    // together, because grid ends meet outline segments.
                                    List<Duct> elements_all = new List<Duct>();

                                    // Outline conductors go first, so at a junction where the
                                    // outline meets the grid it is usually an outline end that is
                                    // visited first and carries the fitting.
                                    foreach (var elem in elements_01)
                                    {
                                        elements_all.Add(elem);
                                    }
                                    foreach (var elem in elements_02)
                                    {
                                        elements_all.Add(elem);
                                    }

                                    foreach (Duct item in elements_all)
                                    {
                                        LocationCurve curve = item.Location as LocationCurve;
                                        if (curve == null) continue;
                                        Line line = curve.Curve as Line;
                                        if (line == null) continue;
                                        XYZ xyz = line.Direction;

                                        try
                                        {
                                            ConnectorManager connectorManager = item.ConnectorManager;
                                            ConnectorSet connectors = connectorManager.Connectors;
                                            foreach (Connector con in connectors)
                                            {
                                                if (con.IsConnected)
                                                {
                                                    continue;
                                                }

                                                // A free end with two neighbours within 2 mm gets a
                                                // tee, and one with three gets a cross. Any other
                                                // count is skipped.
                                                var cons = CommonLibrary.GetConnectors(con, elements_all, 2.MMIntoFeet());

                                                // Example: an outline edge cut at P leaves pieces A
                                                // and B ending at P, and a grid segment G also ends
                                                // there. Visiting A's free end finds B's and G's
                                                // ends within 2 mm, so a tee is placed.
                                                if (cons.Count == 2)
                                                {
                                                    try
                                                    {
                                                        // A new XYZ is built from the origin so that the
                                                        // stored point is a fresh value, not a reference to
                                                        // the connector.
                                                        XYZ p = new XYZ(con.Origin.X, con.Origin.Y, con.Origin.Z);
                                                        // p_points holds the origins already fitted, so one
                                                        // junction gets only one fitting, no matter which of
                                                        // its ends is visited first.
                                                        if (!ContainsPoint(p, p_points))
                                                        {
                                                            // If the tee call throws, p is not recorded, so
                                                            // another free end at the same junction can still
                                                            // try to place a fitting there.
                                                            var fin = doc.Create.NewTeeFitting(con, cons[0], cons[1]);
                                                            p_points.Add(p);
                                                        }

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        AppMain.LoggerShow(ex.ToString(), null);
                                                    }
                                                }

                                                // Example: at an inner grid crossing Q, four grid
                                                // segments end. The first free end visited finds the
                                                // other three within 2 mm, so a cross joins all
                                                // four.
                                                if (cons.Count == 3)
                                                {
                                                    try
                                                    {
                                                        XYZ p = new XYZ(con.Origin.X, con.Origin.Y, con.Origin.Z);
                                                        if (!ContainsPoint(p, p_points))
                                                        {
                                                            var fin = doc.Create.NewCrossFitting(con, cons[0], cons[1], cons[2]);
                                                            p_points.Add(p);
                                                        }

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        AppMain.LoggerShow(ex.ToString(), null);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            AppMain.LoggerShow(ex.ToString(), null);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString(), null);
                                }
                                // This commits all tees and crosses placed before any logged
                                // failure.
                                transaction.Commit();
                            }

                            // The helper region is deleted last. If the delete fails it is only
                            // logged, and the region stays in the model.
                            using (Transaction tr = new Transaction(doc, TransactName.RegionDelete))
                            {
                                tr.Start();
                                try
                                {
                                    // Delete returns the ids of all elements it removed, and they
                                    // are logged as a comma-separated list.
                                    var result = doc.Delete(new List<ElementId>() { FRegion.Id });
                                    if (result != null) AppMain.LoggerShow($"{string.Join(", ", result)}");
                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString(), null);
                                }
                                // The commit runs even if the delete failed, which closes the last
                                // inner transaction of the group.
                                tr.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception that reaches here skips every later transaction in the
                            // block, including deleting the region.
                            AppMain.LoggerShow(ex.ToString(), null);
                        }
                        // Assimilate also runs after a logged outer failure, so whatever inner
                        // transactions committed stay in the model as one undo item.
                        group1.Assimilate();
                    }
                }
            }
        }

        /// <summary>
        /// This does the same build as OnCommandEnded, but with the grounding type name, and it
        /// runs when the monitor reports that the posted command has ended.
        /// </summary>
        private void Uiapp_Idling(object sender, IdlingEventArgs e)
        {
            // With the monitor lambda as caller, sender is the monitor's UI application and the
            // cast succeeds. A non-UIApplication sender makes the method do nothing.
            UIApplication uiapp = sender as UIApplication;
            if (uiapp != null)
            {
                // Only an Idling subscription of this method is removed here; the monitor's
                // CommandEnded lambda is left attached.
                uiapp.Idling -= Uiapp_Idling;


                // FRegion is null when the user cancelled the region tool or when the
                // DocumentChanged handler never subscribed, and then no group is opened.
                if(FRegion != null)
                {
                    UIDocument uidoc = uiapp.ActiveUIDocument;
                    Document doc = uidoc.Document;

                    // The group name marks the work as grounding conductors, and it becomes the
                    // single undo entry.
                    using (var group1 = new TransactionGroup(doc, "‡‡ создать проводники заземления по контуру"))
                    {
                        group1.Start();

                        View view = uidoc.ActiveView;
                        List<XYZ> points_op = new List<XYZ>();
                        List<XYZ> points_ro = new List<XYZ>();

                        if (view is ViewPlan)
                        {
                            // Example: for a box from (2,1,0) to (8,4,0) ft with d the 20 mm
                            // offset, the top pair is (2−d,4+d) and (8+d,4+d), and the bottom pair
                            // is (2−d,1−d) and (8+d,1−d).
                            BoundingBoxXYZ r = FRegion.get_BoundingBox(null);
                            XYZ p1_1 = new XYZ(r.Min.X, r.Max.Y, r.Max.Z) + new XYZ(-20.MMIntoFeet(), 20.MMIntoFeet(), 0);
                            XYZ p1_2 = r.Max + new XYZ(20.MMIntoFeet(), 20.MMIntoFeet(), 0);
                            XYZ p1_3 = r.Min + new XYZ(-20.MMIntoFeet(), -20.MMIntoFeet(), 0);
                            XYZ p1_4 = new XYZ(r.Max.X, r.Min.Y, r.Min.Z) + new XYZ(20.MMIntoFeet(), -20.MMIntoFeet(), 0);
                            points_op.Add(p1_1);
                            points_op.Add(p1_2);
                            points_ro.Add(p1_3);
                            points_ro.Add(p1_4);
                        }
                        else if(view is ViewSection)
                        {
                            AppMain.LoggerShow($"вид ViewSection", null);

                            // These two angles must stay the same for the forward rotations and
                            // for the inverses below; changing either in only one place leaves the
                            // corners off the drawn region.
                            double PerpendicularRotationAngle = view.GetAngleToBasicY();
                            double verticalRotationAngle = view.GetAngleToBasicZ();
                            AppMain.LoggerShow($"rotationAngle (угол поворота вида в плоскости XY к оси Y): {Math.Round(PerpendicularRotationAngle.RadiansToDegrees(),2)}", null);
                            AppMain.LoggerShow($"rotationAngleZ (угол поворота вида к плоскости XY): {Math.Round(verticalRotationAngle.RadiansToDegrees(),2)}", null);

                            List<Line> Borders_op = new List<Line>();
                            List<Line> Borders_ro = new List<Line>(); 
                            bool HowtToAdd = true;

                            // The crop shape only fills the two border lists; the corners still
                            // come from the region's bounding box.
                            var s = view.GetCropRegionShapeManager();
                            if (s != null)
                            {
                                CurveLoop curveloop = s.GetAnnotationCropShape();
                                IList<CurveLoop> curveloopList = s.GetCropShape();

                                if(curveloopList != null && curveloopList.Count > 0)
                                {
                                    curveloop = curveloopList.First();
                                }

                                if (curveloop != null)
                                {
                                    foreach (Curve c in curveloop)
                                    {
                                        Line a = c as Line;
                                        if (HowtToAdd)
                                        {
                                            Borders_op.Add(a);
                                            HowtToAdd = false;
                                        }
                                        else
                                        {
                                            Borders_ro.Add(a);
                                            HowtToAdd = true;
                                        }
                                    }
                                }

                                if(Borders_ro.Count == 2)
                                {
                                    Line temp_1 = Borders_ro[0];
                                    Line temp_2 = Borders_ro[1];
                                    if(Borders_ro[1].GetEndPoint(0).Z > Borders_ro[0].GetEndPoint(1).Z)
                                    {
                                        temp_1 = Borders_ro[1];
                                        temp_2 = Borders_ro[0];
                                    }
                                }
                            }
                            // This uses the same pivot as the other section branch, and all four
                            // region rotations share it so the region returns to where it was
                            // drawn.
                            XYZ rotationPoint = FRegion.GetBoundaries().FirstOrDefault().GetPlane().Origin;
                            AppMain.LoggerShow($"rotationPoint (точка вращения контура): {rotationPoint.Print()}", null);
                            using (Transaction tr = new Transaction(doc, "rotate 1"))
                            {
                                tr.Start();
                                AppMain.LoggerShow($"транзакция rotate 1 (поворот в плоскости XY на - {Math.Round(PerpendicularRotationAngle.RadiansToDegrees(), 2)})", null);
                                // Angles of 0.0001 rad or less skip the rotation, and the matching
                                // inverse step below skips under the same test, so the two stay
                                // paired.
                                if (Math.Abs(PerpendicularRotationAngle) > 0.0001) ElementTransformUtils.RotateElement(doc, FRegion.Id, Line.CreateBound(rotationPoint, rotationPoint + new XYZ(0, 0, 0.1)), -PerpendicularRotationAngle);
                                tr.Commit();
                            }
                            using (Transaction tr = new Transaction(doc, "rotate 2"))
                            {
                                tr.Start();
                                AppMain.LoggerShow($"транзакция rotate 2 (поворот к плоскости XY на {Math.Round(Math.Round(verticalRotationAngle.RadiansToDegrees(),2))})", null);
                                // This uses the same +X axis through the pivot as the point
                                // inverse below, which undoes it with the opposite sign.
                                if (Math.Abs(verticalRotationAngle) > 0.0001) ElementTransformUtils.RotateElement(doc, FRegion.Id, Line.CreateBound(rotationPoint, rotationPoint + new XYZ(0.1, 0, 0)), verticalRotationAngle);
                                tr.Commit();
                            }

                            // Only this box, read between the forward rotations and the rotations
                            // back, is in the flattened frame; the region returns to its drawn
                            // position before the boundaries are read.
                            BoundingBoxXYZ r = FRegion.get_BoundingBox(null);
                            // The box midpoint is used only as the pivot for the 180° turn of the
                            // four corners.
                            XYZ regionCenter = (r.Min + r.Max)/2;
                            XYZ p1_1 = new XYZ(r.Min.X, r.Max.Y, r.Max.Z) + new XYZ(-20.MMIntoFeet(), 20.MMIntoFeet(), 0);
                            XYZ p1_2 = r.Max + new XYZ(20.MMIntoFeet(), 20.MMIntoFeet(), 0);
                            XYZ p1_3 = r.Min + new XYZ(-20.MMIntoFeet(), -20.MMIntoFeet(), 0);
                            XYZ p1_4 = new XYZ(r.Max.X, r.Min.Y, r.Min.Z) + new XYZ(20.MMIntoFeet(), -20.MMIntoFeet(), 0);
                            points_op.Add(p1_1);
                            points_op.Add(p1_2);
                            points_ro.Add(p1_3);
                            points_ro.Add(p1_4);


                            List<XYZ> p0_points_op = new List<XYZ>();
                            List<XYZ> p0_points_ro = new List<XYZ>();
                            // The 180° turn keeps Z and maps (x,y) to (2cx − x, 2cy − y). With
                            // centre (5,2.5), the corner (2−d,4+d) goes to (8+d,1−d).
                            Line reverseLine = Line.CreateBound(regionCenter, regionCenter + new XYZ(0, 0, 0.1));
                            foreach (var item in points_op)
                            {
                                var Xform_1 = Transform.CreateRotationAtPoint(reverseLine.Direction, Math.PI, regionCenter);
                                var res = Xform_1.OfPoint(item);
                                p0_points_op.Add(res);
                            }
                            foreach (var item in points_ro)
                            {
                                var Xform_1 = Transform.CreateRotationAtPoint(reverseLine.Direction, Math.PI, regionCenter);
                                var res = Xform_1.OfPoint(item);
                                p0_points_ro.Add(res);
                            }

                            List<XYZ> p1_points_op = new List<XYZ>();
                            List<XYZ> p1_points_ro = new List<XYZ>();
                            Line perpendicularLine = Line.CreateBound(rotationPoint, rotationPoint + new XYZ(0.1, 0, 0));
                            // The inverse of the vertical tilt is applied first, because the
                            // forward tilt was applied last.
                            foreach (var item in p0_points_op)
                            {
                                if (Math.Abs(verticalRotationAngle) > 0.0001)
                                {
                                    var Xform_1 = Transform.CreateRotationAtPoint(perpendicularLine.Direction, (-1*verticalRotationAngle), rotationPoint);
                                    var res = Xform_1.OfPoint(item);
                                    p1_points_op.Add(res);
                                }
                                else p1_points_op.Add(item);
                            }
                            foreach (var item in p0_points_ro)
                            {
                                if (Math.Abs(verticalRotationAngle) > 0.0001)
                                {
                                    var Xform_1 = Transform.CreateRotationAtPoint(perpendicularLine.Direction, (-1 * verticalRotationAngle), rotationPoint);
                                    var res = Xform_1.OfPoint(item);
                                    p1_points_ro.Add(res);
                                }
                                else p1_points_ro.Add(item);
                            }

                            List<XYZ> p_points_op = new List<XYZ>();
                            List<XYZ> p_points_ro = new List<XYZ>();
                            Line zAxisLine = Line.CreateBound(rotationPoint, rotationPoint + new XYZ(0, 0, 0.1));
                            // The in-plane turn is undone last, because it was applied first.
                            foreach (var item in p1_points_op)
                            {
                                if (Math.Abs(PerpendicularRotationAngle) > 0.0001)
                                {
                                    var Xform_1 = Transform.CreateRotationAtPoint(zAxisLine.Direction, (PerpendicularRotationAngle), rotationPoint);
                                    var res = Xform_1.OfPoint(item);
                                    p_points_op.Add(res);
                                }
                                else p_points_op.Add(item);
                            }
                            foreach (var item in p1_points_ro)
                            {
                                if (Math.Abs(PerpendicularRotationAngle) > 0.0001)
                                {
                                    var Xform_1 = Transform.CreateRotationAtPoint(zAxisLine.Direction, (PerpendicularRotationAngle), rotationPoint);
                                    var res = Xform_1.OfPoint(item);
                                    p_points_ro.Add(res);
                                }
                                else p_points_ro.Add(item);
                            }


                            // The section results replace the rotated-frame corners in the same
                            // lists that the plan branch fills.
                            points_op.Clear();
                            points_ro.Clear();

                            foreach (var item in p_points_op)
                            {
                                points_op.Add(item);
                            }
                            foreach (var item in p_points_ro)
                            {
                                points_ro.Add(item);
                            }

                            // Rotating back happens before the conductors are created, so the
                            // boundaries read later are in the drawn position.
                            using (Transaction tr = new Transaction(doc, "rotate -2"))
                            {
                                tr.Start();
                                AppMain.LoggerShow($"транзакция rotate -2 (поворот от плоскости XY на - {Math.Round(verticalRotationAngle.RadiansToDegrees(), 2)})", null);
                                if (Math.Abs(verticalRotationAngle) > 0.0001) ElementTransformUtils.RotateElement(doc, FRegion.Id, Line.CreateBound(rotationPoint, rotationPoint + new XYZ(0.1, 0, 0)), -verticalRotationAngle);
                                tr.Commit();
                            }

                            using (Transaction tr = new Transaction(doc, "rotate -1"))
                            {
                                tr.Start();
                                AppMain.LoggerShow($"транзакция rotate -1 (поворот в плоскости XY на {Math.Round(PerpendicularRotationAngle.RadiansToDegrees(), 2)})", null);
                                if (Math.Abs(PerpendicularRotationAngle) > 0.0001) ElementTransformUtils.RotateElement(doc, FRegion.Id, Line.CreateBound(rotationPoint, rotationPoint + new XYZ(0, 0, 0.1)), PerpendicularRotationAngle);
                                tr.Commit();
                            }
                        }

                        // Both arrays must hold at least two points before PlaneFrame is built,
                        // which holds only after the plan or section branch has run.
                        XYZ[] box_points_op = points_op.ToArray();
                        XYZ[] box_points_ro = points_ro.ToArray();

                        // The order is bottom-left, top-left, top-right, bottom-right for a plan,
                        // so the four points go round the box in turn: up, across and down.
                        PlaneFrame planeFrame = new PlaneFrame(box_points_ro[0], box_points_op[0], box_points_op[1], box_points_ro[1]);

                        try
                        {
                            // If no duct system element exists, duct_base is null. Every
                            // Duct.Create then throws and is logged, no conductors are made, and
                            // the region is still deleted at the end.
                            Element duct_base = new FilteredElementCollector(doc)
                                .OfCategory(BuiltInCategory.OST_DuctSystem).ToArray().FirstOrDefault();

                            // This lookup uses the grounding saved name, the same one Execute
                            // checked before setting it as the default duct type.
                            DuctType ductType = null;
                            try
                            {
                                ductType = new FilteredElementCollector(doc)
                                    .OfClass(typeof(DuctType))
                                    .Cast<DuctType>()
                                    .ToArray().Where(a => a.Name.Equals(GlobalParameters.GetSavedCurrentDuctType_Заземление_Name(doc))).FirstOrDefault();
                            }
                            catch
                            {

                            }

                            // NewDuctType is true only when the saved grounding type was not
                            // found. It then keeps the fallback type's own sizes off the
                            // conductors.
                            bool NewDuctType = ductType == null;
                            if (ductType == null)
                            {
                                ductType = new FilteredElementCollector(doc)
                                .OfClass(typeof(DuctType))
                                .Cast<DuctType>().ToArray().FirstOrDefault(); ;
                            }

                            // A section view has no GenLevel, so the fallback level below is used
                            // and conductors in sections are hosted on it.
                            Level level = uidoc.Document.ActiveView.GenLevel;
                            if (level == null)
                            {
                                level = new FilteredElementCollector(doc)
                                    .OfClass(typeof(Level))
                                    .ToArray().FirstOrDefault() as Level;
                            }

                            // The size parameters are looked up on the type by name, so a type
                            // without them uses the fixed fallback sizes.
                            double width = ductType.LookupParameter("ADSK_Размер_Ширина")?.AsDouble() ?? 10.MMIntoFeet();
                            double height = ductType.LookupParameter("ADSK_Размер_Высота")?.AsDouble() ?? 10.MMIntoFeet();
                            double diameter = ductType.LookupParameter("ADSK_Размер_Диаметр")?.AsDouble() ?? 8.MMIntoFeet();

                            if (width < 1.MMIntoFeet())
                            {
                                width = 10.MMIntoFeet();
                            }
                            if (height < 1.MMIntoFeet())
                            {
                                height = 10.MMIntoFeet();
                            }
                            if (diameter < 1.MMIntoFeet())
                            {
                                diameter = 8.MMIntoFeet();
                            }

                            // Reading the boundaries here gives the loops in the drawn position,
                            // for the outline split and for GetNetLines.
                            IList<CurveLoop> curveloopList = FRegion.GetBoundaries();

                            List<Duct> elements_01 = new List<Duct>();
                            List<Duct> elements_02 = new List<Duct>();

                            // The upper and lower sides are split with one step value, so for a
                            // box the two arrays are expected to line up index by index.
                            Line line_01 = Line.CreateBound(box_points_op[0], box_points_op[1]);
                            Line line_02 = Line.CreateBound(box_points_ro[0], box_points_ro[1]);

                            XYZ[] points_01_01 = CommonLibrary.GetPoints(line_01, conductor_step_horiz);
                            XYZ[] points_01_02 = CommonLibrary.GetPoints(line_02, conductor_step_horiz);

                            Line line_03 = Line.CreateBound(box_points_op[0], box_points_ro[0]);
                            Line line_04 = Line.CreateBound(box_points_op[1], box_points_ro[1]);

                            XYZ[] points_02_01 = CommonLibrary.GetPoints(line_03, conductor_step_vert);
                            XYZ[] points_02_02 = CommonLibrary.GetPoints(line_04, conductor_step_vert);

                            // lines_02 and line_02 are different variables: the first is the list
                            // of grid lines, the second the single lower side of the box.
                            List<Line> lines_02 = new List<Line>();
                            for (int i = 0; i < points_01_01.Length; i++)
                            {
                                Line line = Line.CreateBound(points_01_01[i], points_01_02[i]);
                                lines_02.Add(line);
                            }

                            List<Line> lines_04 = new List<Line>();
                            for (int i = 0; i < points_02_01.Length; i++)
                            {
                                Line line = Line.CreateBound(points_02_01[i], points_02_02[i]);
                                lines_04.Add(line);
                            }

                            // This list of fitted points lives for one build only, so points from
                            // earlier runs are never compared.
                            List<XYZ> p_points = new List<XYZ>();

                            // Outline conductors are created and tagged in this one transaction
                            // before any elbow or grid work starts.
                            using (Transaction transaction = new Transaction(doc, TransactName.RegionBoundaryCreate))
                            {
                                transaction.Start();
                                try
                                {
                                    int j = 0;
                                    CurveLoop curveloop = null;
                                    foreach (var curveLoop in curveloopList)
                                    {
                                        if (j == 0)
                                        {
                                            curveloop = curveLoop;
                                        }
                                        // Only loops that IsInsideOfCurveLoop accepts against the
                                        // first loop become outline conductors; the first loop is
                                        // always tested against itself.
                                        if (CommonLibrary.IsInsideOfCurveLoop(curveLoop, curveloop))
                                        {
                                            foreach (Curve curve in curveLoop)
                                            {
                                                // The outline is split by both grid sets, so each
                                                // point where any grid line crosses it becomes a
                                                // segment end.
                                                var points = CommonLibrary.GetPointsFromCurveDividedByLines(curve, lines_02, lines_04);
                                                for (int k = 1; k < points.Count; k++)
                                                {
                                                    // Any exception here ends the outline loop and is
                                                    // logged by the catch below, but segments already
                                                    // made stay in the commit.
                                                    Duct duct = Duct.Create(doc, duct_base.Id, ductType.Id, level.Id, points[k - 1], points[k]);
                                                    // The lift is applied after creation, so the points
                                                    // passed to Duct.Create stay in the region's plane.
                                                    if (conductor_height != 0)
                                                        ElementTransformUtils.MoveElement(doc, duct.Id, new XYZ(0, 0, conductor_height));
                                                    elements_01.Add(duct);

                                                }
                                            }
                                        }
                                        j += 1;
                                    }


                                    // All outline conductors are tagged in one loop after
                                    // creation, so a failure during creation leaves the earlier
                                    // conductors still to be tagged.
                                    foreach (Duct item in elements_01)
                                    {
                                        if (!NewDuctType) item.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.Set(width);
                                        if (!NewDuctType) item.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.Set(height);
                                        if (!NewDuctType) item.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.Set(diameter);
                                        item.get_Parameter(FOP_.Id_вида.Guid)?.Set((int)view.Id.GetValue());
                                        try
                                        {
                                            string planeFrame_str = JsonConvert.SerializeObject(planeFrame);
                                            item.get_Parameter(FOP_.PlaneFrame.Guid)?.Set(planeFrame_str);
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString(), null);
                                }
                                transaction.Commit();
                            }

                            // Elbows come before the grid, so only outline corners can get one.
                            using (Transaction transaction = new Transaction(doc, TransactName.CreateFittings))
                            {
                                transaction.Start();
                                try
                                {
                                    foreach (Duct item in elements_01)
                                    {
                                        LocationCurve curve = item.Location as LocationCurve;
                                        if (curve == null) continue;
                                        Line line = curve.Curve as Line;
                                        if (line == null) continue;
                                        XYZ xyz = line.Direction;

                                        try
                                        {
                                            ConnectorManager connectorManager = item.ConnectorManager;
                                            ConnectorSet connectors = connectorManager.Connectors;
                                            foreach (Connector con in connectors)
                                            {
                                                if (con.IsConnected)
                                                {
                                                    continue;
                                                }
                                                // The elbow search accepts ends up to 60 mm apart, a
                                                // much wider tolerance than the 2 mm used for tees
                                                // and crosses.
                                                Connector con_other = CommonLibrary.GetConnector(con, elements_01, 60.MMIntoFeet());
                                                if (con_other == null) continue;
                                                if (con_other.IsConnected) continue;

                                                var r_001 = con_other.CoordinateSystem.BasisZ.IsAlmostEqualTo(-1 * con.CoordinateSystem.BasisZ);
                                                var r_002 = con_other.CoordinateSystem.BasisZ.AngleTo(con.CoordinateSystem.BasisZ);

                                                // The difference from π/2 must be under 0.0001 rad;
                                                // a corner at 89° or 91° gets no elbow.
                                                if (Math.Abs(r_002 - Math.PI / 2) < 0.0001)
                                                {
                                                    try
                                                    {
                                                        var fin = doc.Create.NewElbowFitting(con, con_other);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        AppMain.LoggerShow(ex.ToString(), null);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            AppMain.LoggerShow(ex.ToString(), null);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString(), null);
                                }
                                transaction.Commit();
                            }


                            // Grid conductors follow in a separate transaction so that elbows on
                            // the outline are already committed.
                            using (Transaction transaction = new Transaction(doc, TransactName.RegionNetCreate))
                            {
                                transaction.Start();
                                try
                                {
                                    // The clipping gets the outline conductors and the height, so
                                    // the grid is clipped against the outline already placed at
                                    // the same lifted level.
                                    List<Line> lines_01 = CommonLibrary.GetNetLines(curveloopList, lines_02, elements_01, conductor_height);
                                    List<Line> lines_02_02 = CommonLibrary.GetNetLines(curveloopList, lines_04, elements_01, conductor_height);

                                    foreach (Line item in lines_01)
                                    {
                                        // Lines from lines_02 are cut only at lines_04, so each
                                        // crossing of the two sets becomes a segment end.
                                        var points = CommonLibrary.GetPointsFromCurveDividedByLines(item, new List<Line>(), lines_04);
                                        int j = 1;
                                        while (j < points.Count)
                                        {
                                            try
                                            {
                                                Duct duct = Duct.Create(doc, duct_base.Id, ductType.Id, level.Id, points[j - 1], points[j]);
                                                if (conductor_height != 0)
                                                    ElementTransformUtils.MoveElement(doc, duct.Id, new XYZ(0, 0, conductor_height));
                                                elements_02.Add(duct);
                                            }
                                            catch (Exception ex)
                                            {
                                                AppMain.LoggerShow(ex.ToString(), null);
                                            }

                                            j += 1;
                                        }
                                    }


                                    foreach (Line item in lines_02_02)
                                    {
                                        // Lines from lines_04 are cut only at lines_02, giving
                                        // matching ends at every crossing from the other
                                        // direction.
                                        var points = CommonLibrary.GetPointsFromCurveDividedByLines(item, lines_02, new List<Line>());
                                        int j = 1;
                                        while (j < points.Count)
                                        {
                                            try
                                            {
                                                Duct duct = Duct.Create(doc, duct_base.Id, ductType.Id, level.Id, points[j - 1], points[j]);
                                                if (conductor_height != 0)
                                                    ElementTransformUtils.MoveElement(doc, duct.Id, new XYZ(0, 0, conductor_height));
                                                elements_02.Add(duct);
                                            }
                                            catch (Exception ex)
                                            {
                                                AppMain.LoggerShow(ex.ToString(), null);
                                            }

                                            j += 1;
                                        }
                                    }

                                    // The grid conductors get the same size rule and the same tags
                                    // as the outline conductors.
                                    foreach (Duct item in elements_02)
                                    {
                                        if (!NewDuctType) item.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.Set(width);
                                        if (!NewDuctType) item.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.Set(height);
                                        if (!NewDuctType) item.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.Set(diameter);
                                        item.get_Parameter(FOP_.Id_вида.Guid)?.Set((int)view.Id.GetValue());
                                        try
                                        {
                                            string planeFrame_str = JsonConvert.SerializeObject(planeFrame);
                                            item.get_Parameter(FOP_.PlaneFrame.Guid)?.Set(planeFrame_str);
                                        }
                                        catch
                                        {

                                        }
                                    }



                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString(), null);
                                }
                                transaction.Commit();
                            }


                            // The tee and cross pass sees outline and grid conductors together in
                            // a separate transaction.
                            using (Transaction transaction = new Transaction(doc, TransactName.CreateFittings))
                            {
                                transaction.Start();
                                try
                                {
                                    List<Duct> elements_all = new List<Duct>();

                                    foreach (var elem in elements_01)
                                    {
                                        elements_all.Add(elem);
                                    }
                                    foreach (var elem in elements_02)
                                    {
                                        elements_all.Add(elem);
                                    }

                                    foreach (Duct item in elements_all)
                                    {
                                        LocationCurve curve = item.Location as LocationCurve;
                                        if (curve == null) continue;
                                        Line line = curve.Curve as Line;
                                        if (line == null) continue;
                                        XYZ xyz = line.Direction;

                                        try
                                        {
                                            ConnectorManager connectorManager = item.ConnectorManager;
                                            ConnectorSet connectors = connectorManager.Connectors;
                                            foreach (Connector con in connectors)
                                            {
                                                if (con.IsConnected)
                                                {
                                                    continue;
                                                }

                                                // The neighbours are searched among all conductors
                                                // of this run within 2 mm of the free end; the count
                                                // found picks tee or cross.
                                                var cons = CommonLibrary.GetConnectors(con, elements_all, 2.MMIntoFeet());

                                                if (cons.Count == 2)
                                                {
                                                    try
                                                    {
                                                        XYZ p = new XYZ(con.Origin.X, con.Origin.Y, con.Origin.Z);
                                                        // ContainsPointGrounding applies the same 0.0001 ft
                                                        // test as ContainsPoint, so one junction gets at
                                                        // most one fitting.
                                                        if (!ContainsPointGrounding(p, p_points))
                                                        {
                                                            // After a successful tee the point is recorded, so
                                                            // the other two ends at that junction are skipped.
                                                            var fin = doc.Create.NewTeeFitting(con, cons[0], cons[1]);
                                                            p_points.Add(p);
                                                        }

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        AppMain.LoggerShow(ex.ToString(), null);
                                                    }
                                                }

                                                if (cons.Count == 3)
                                                {
                                                    try
                                                    {
                                                        XYZ p = new XYZ(con.Origin.X, con.Origin.Y, con.Origin.Z);
                                                        if(!ContainsPointGrounding(p, p_points))
                                                        {
                                                            // After a successful cross the point is recorded, so
                                                            // the remaining three ends at that junction are
                                                            // skipped.
                                                            var fin = doc.Create.NewCrossFitting(con, cons[0], cons[1], cons[2]);
                                                            p_points.Add(p);
                                                        }

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        AppMain.LoggerShow(ex.ToString(), null);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            AppMain.LoggerShow(ex.ToString(), null);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString(), null);
                                }
                                transaction.Commit();
                            }

                            // The helper region is removed only after all four build transactions
                            // have committed.
                            using (Transaction tr = new Transaction(doc, TransactName.RegionDelete))
                            {
                                tr.Start();
                                try
                                {
                                    // This uses the region id; no check is made on whether the
                                    // conductors were actually created.
                                    var result = doc.Delete(new List<ElementId>() { FRegion.Id });
                                    if (result != null) AppMain.LoggerShow($"{string.Join(", ", result)}");
                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString(), null);
                                }
                                tr.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception caught here skips the remaining transactions of this
                            // block, including the delete.
                            AppMain.LoggerShow(ex.ToString(), null);
                        }
                        // The group is assimilated on every path through this block, so all
                        // committed inner transactions become one undo item.
                        group1.Assimilate();
                    }
                }
            }
        }

        /// <summary>
        /// The handler unsubscribes before reading, so only the first change after Execute is
        /// examined. The last FilledRegion added in that change wins.
        /// </summary>
        private void Application_DocumentChanged(object sender, Autodesk.Revit.DB.Events.DocumentChangedEventArgs e)
        {
            // The sender is expected to be the Revit application object; for any other sender the
            // handler neither unsubscribes nor reads anything.
            Autodesk.Revit.ApplicationServices.Application app = sender as Autodesk.Revit.ApplicationServices.Application;
            if (app != null)
            {

                try
                {
                    // Unsubscribing comes first, so an exception below still leaves the handler
                    // detached.
                    app.DocumentChanged -= Application_DocumentChanged;
                    // The added ids come from the event arguments, so other elements added in the
                    // same change are checked and ignored if they are not filled regions.
                    ICollection<ElementId> addedIds = e.GetAddedElementIds();

                    if (addedIds != null && addedIds.Count > 0)
                    {
                        foreach (ElementId elid in addedIds)
                        {
                            // The element is fetched from the event's own document, which is the
                            // one that changed.
                            FilledRegion filledRegion = e.GetDocument().GetElement(elid) as FilledRegion;
                            if (filledRegion != null)
                            {
                                // The region's name is logged as evidence that the region was
                                // captured.
                                AppMain.LoggerShow(filledRegion.Name, null);
                                // This overwrites any earlier value, so if several regions were
                                // added in this change the last one in iteration order is kept.
                                FRegion = filledRegion;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppMain.LoggerShow(ex.ToString(), null);
                }
            }
        }

        /// <summary>
        /// This places a junction fitting from the first Junctions rule of the duct type's routing
        /// preferences. It returns null if that part is not a FamilySymbol, if a fitting of the
        /// same family already stands within 0.01 ft, or if an error occurs.
        /// </summary>
        private FamilyInstance PutFitting(Duct duct, XYZ point, View view, bool? right = true)
        {
            // right is applied to mult, but mult is not used anywhere below.
            int mult = 1;
            if(right == false)
            {
                mult = -1;
            }

            try
            {
                // The fitting is hosted on the duct's own level.
                Level level = duct.Document.GetElement(duct.LevelId) as Level;

                DuctType ductType = duct.DuctType;
                // The rule comes from the routing preferences of the duct's type, so the fitting
                // family follows that type's settings.
                RoutingPreferenceManager routingPreferenceManager = ductType.RoutingPreferenceManager;
                RoutingPreferenceRule routingPreferenceRule = routingPreferenceManager.GetRule(RoutingPreferenceRuleGroupType.Junctions, 0);
                ElementId elementId = routingPreferenceRule.MEPPartId;
                // The part id from the rule is resolved to an element; if it is not a
                // FamilySymbol, nothing is placed and null is returned.
                Element symbol = duct.Document.GetElement(elementId);

                FamilySymbol familySymbol = symbol as FamilySymbol;
                if (familySymbol != null)
                {
                    // The duplicate check compares family names within 0.01 ft of the point, so
                    // another type of the same family at that point also blocks placement.
                    if (!IsFittingInPoint(duct, familySymbol, point))
                    {
                        // The instance is placed at the point on the level as non-structural, with
                        // no rotation and no connection to the duct.
                        return duct.Document.Create.NewFamilyInstance(point, familySymbol, level, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception from the lookups or the placement is logged and the method falls
                // through to return null.
                AppMain.LoggerShow(ex.ToString()??"");
            }

            return null;
        }

        /// <summary>
        /// Returns true only if an instance of the same family name lies within 0.01 ft of point. A
        /// lookup error is logged and gives false.
        /// </summary>
        public bool IsFittingInPoint(Duct duct, FamilySymbol fittingSymbol, XYZ point)
        {
            bool res = false;
            try
            {
                // The collector scans every family instance in the document, not only those in a
                // view or near the duct.
                var collector_01 = new FilteredElementCollector(duct.Document)
                .OfClass(typeof(FamilyInstance))
                .WhereElementIsNotElementType();

                List<FamilyInstance> fits = new List<FamilyInstance>();

                foreach (Element elem in collector_01)
                {
                    
                    FamilyInstance fi = elem as FamilyInstance;
                    if (fi != null)
                    {
                        // Matching is by family name only, so any type of the fitting's family
                        // counts.
                        if (fi.Symbol.FamilyName.Equals(fittingSymbol.FamilyName))
                        {
                            fits.Add(fi);
                        }
                    }
                }

                // Distances are in feet: 0.01 ft is about 3 mm, so only an instance at practically
                // the same point counts.
                foreach (FamilyInstance fi in fits)
                {
                    LocationPoint loc = fi.Location as LocationPoint;
                    // An instance without a LocationPoint throws here. The catch then ends the
                    // search and the method returns false.
                    if (point.DistanceTo(loc.Point) < 0.01) return true;
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString() ?? "");
            }

            return res;
		}

        /// <summary>
        /// Works like IsFittingInPoint but returns the matching instance, or null when there is
        /// none or an error occurs.
        /// </summary>
        public FamilyInstance GetFittingInPoint(Duct duct, FamilySymbol fittingSymbol, XYZ point)
        {
            try
            {
                // Same scan as IsFittingInPoint: every non-type family instance in the document
                // whose family name matches.
                var collector_01 = new FilteredElementCollector(duct.Document)
                .OfClass(typeof(FamilyInstance))
                .WhereElementIsNotElementType();

                List<FamilyInstance> fits = new List<FamilyInstance>();

                foreach (Element elem in collector_01)
                {

                    FamilyInstance fi = elem as FamilyInstance;
                    if (fi != null)
                    {
                        if (fi.Symbol.FamilyName.Equals(fittingSymbol.FamilyName))
                        {
                            fits.Add(fi);
                        }
                    }
                }

                foreach (FamilyInstance fi in fits)
                {
                    LocationPoint loc = fi.Location as LocationPoint;
                    // The first match in collector order is returned; others within the same
                    // distance are ignored.
                    if (point.DistanceTo(loc.Point) < 0.01) return fi;
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString() ?? "");
            }

            return null;
        }



        private System.Collections.Generic.List<Line> Lines = new System.Collections.Generic.List<Line>();

        /// <summary>
        /// The tolerance is 0.0001 ft, so only points that are practically identical count as the
        /// same junction.
        /// </summary>
        internal static bool ContainsPoint(XYZ _p, System.Collections.Generic.List<XYZ> _points)
        {
            foreach (XYZ p in _points)
            {
                // 0.0001 ft is about 0.03 mm, so two junction points 1 mm apart count as
                // different. The scan is linear over every stored point.
                if (p.DistanceTo(_p) < 0.0001) return true;
            }

            return false;
        }

        /// <summary>
        /// Same test as ContainsPoint with the same 0.0001 ft tolerance; Uiapp_Idling uses this one
        /// and OnCommandEnded uses ContainsPoint.
        /// </summary>
        internal static bool ContainsPointGrounding(XYZ _p, System.Collections.Generic.List<XYZ> _points)
        {
            foreach (XYZ p in _points)
            {
                if (p.DistanceTo(_p) < 0.0001) return true;
            }

            return false;
        }
    }

}
