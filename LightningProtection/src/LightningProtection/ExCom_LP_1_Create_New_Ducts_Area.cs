/*
 * Runs as a Revit external command that turns a user-drawn filled region into duct runs. Execute
 * reads the saved height and step settings, posts the built-in Filled Region command and
 * subscribes two handlers. Application_DocumentChanged stores the new FilledRegion in FRegion, and
 * Uiapp_Idling reads it and does the building. Uiapp_Idling lays a duct along each straight edge
 * of the region and a grid of ducts across it, in plan from the bounding box and in section from
 * the crop shape. It then adds end, elbow and cross fittings and deletes the region. Each handler
 * detaches itself on its first call, so Idling builds only if FRegion is already set by then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

namespace LightningProtection
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for Execute; every model change
    /// happens later in the idling handler, which opens its own transactions.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    public class ExCom_LP_1_Create_New_Ducts_Area : IExternalCommand
    {
        /// <summary>
        /// Both flags start true and are cleared in Execute when the matching step is zero. They
        /// are cross-wired: horizontal runs are spaced by conductor_step_vert, so a zero vertical
        /// step clears make_horiz_conductors.
        /// </summary>
        private bool make_vert_conductors { get; set; } = true;
        private bool make_horiz_conductors { get; set; } = true;

        /// <summary>
        /// Vertical offset in feet added to the region's Z. Contour ducts and plan grid runs get
        /// it, and Execute sets it to zero in section views.
        /// </summary>
        private double conductor_height { get; set; }
        /// <summary>
        /// Spacing in feet between horizontal runs along Y in plan. In section it is the spacing of
        /// points along the first crop-shape edge group.
        /// </summary>
        private double conductor_step_vert { get; set; }
        /// <summary>
        /// Spacing in feet between vertical runs along X in plan. In section it is the spacing of
        /// points along the second crop-shape edge group.
        /// </summary>
        private double conductor_step_horiz { get; set; }

        /// <summary>
        /// Each probe line built to test whether a grid segment lies inside the region face is
        /// appended here, in both plan and section modes.
        /// </summary>
        List<Line> Lines = new List<Line>();

        /// <summary>
        /// Written by Application_DocumentChanged when a FilledRegion is added, then read, used as
        /// the source of all geometry and finally deleted by Uiapp_Idling.
        /// </summary>
        private FilledRegion FRegion { get; set; }

        /// <summary>
        /// Only reads settings and queues the drawing command here, and changes no model elements.
        /// The building happens later in the event handlers subscribed below, after the user has
        /// drawn the region.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet)
        {
            // When AppMain.Expired() is true the command ends at once and still reports success,
            // so Revit shows no error and no handler is subscribed.
            if (AppMain.Expired()) return Result.Succeeded;
            // Получаем ссылку на текущий документ
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document doc = uidoc.Document;

            // The saved values are in millimetres and are converted to feet, the internal length
            // unit of Revit. For example, a saved step of 1000 mm becomes about 3.28 ft.
            conductor_height = DoubleIntExtension.MMIntoFeet(GlobalParameters.GetSavedDuctHeightAboveLevel(doc));
            conductor_step_vert = DoubleIntExtension.MMIntoFeet(GlobalParameters.GetSavedVerticalStep(doc));
            conductor_step_horiz = DoubleIntExtension.MMIntoFeet(GlobalParameters.GetSavedHorizontalStep(doc));

            // In a section the region is drawn in the vertical view plane, so adding a Z offset
            // would push the ducts off the drawn shape. The height is forced to zero there.
            if (uidoc.ActiveView is ViewSection) conductor_height = 0;

            // A zero step would make the plan grid loops never advance, so the matching direction
            // is switched off. Zero vertical step disables the horizontal runs, and zero
            // horizontal step disables the vertical ones.
            if (conductor_step_vert == 0) make_horiz_conductors = false;
            if (conductor_step_horiz == 0) make_vert_conductors = false;

            try
            {
                // Posting only queues the Filled Region command; it runs after Execute returns.
                // That is why the result must be collected by the two handlers rather than read
                // here.
                RevitCommandId commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.FilledRegion);
                uidoc.Application.PostCommand(commandId);
                // The change handler must be attached before the user finishes drawing, otherwise
                // the added region would not be captured into FRegion.
                uiapp.Application.DocumentChanged += Application_DocumentChanged;
                uiapp.Idling += Uiapp_Idling;
            }
            catch (Exception ex)
            {
                // A failure to post or subscribe is only logged, and the command still returns
                // Succeeded.
                AppMain.LoggerShow(ex.ToString(), null);
            }

            // Returning here hands control back to Revit so the posted command can start.
            return Result.Succeeded;
        }

        /// <summary>
        /// Does all of the model work in one pass. It creates contour ducts along the region edges,
        /// then grid ducts with end fittings, elbows between contour ducts and cross fittings where
        /// grid ducts meet, and finally removes the region. Each stage has its own transaction, so
        /// an earlier stage stays committed when a later one fails.
        /// </summary>
        private void Uiapp_Idling(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
        {
            UIApplication app = sender as UIApplication;

            if (app != null)
            {
                // Detaching first makes the handler run at most once per command, whether or not a
                // region was captured.
                app.Idling -= Uiapp_Idling;

                // If no region was added before this first idle call, nothing is built and the
                // command leaves no trace.
                if (FRegion != null)
                {
                    UIDocument uidoc = app.ActiveUIDocument;
                    Document doc = uidoc.Document;
                    View view = uidoc.ActiveView;

                    // The bounding box is taken in model coordinates because a null view is
                    // passed. Plan mode uses it to limit the grid ordinates.
                    var box = FRegion.get_BoundingBox(null);


                    try
                    {
                        // The first element in the duct-system category is taken, and its id is
                        // passed as the system argument of every Duct.Create call below.
                        Element mst = new FilteredElementCollector(doc)
                                                                                    .OfCategory(BuiltInCategory.OST_DuctSystem)
                                                                                    .ToArray()
                                                                                    .FirstOrDefault();

                        Autodesk.Revit.DB.Mechanical.DuctType ductType = null;
                        try
                        {
                            // Looks up the duct type whose name equals the saved
                            // lightning-protection type name. Any exception in the lookup is
                            // swallowed, which leaves ductType null.
                            ductType = (from Autodesk.Revit.DB.Mechanical.DuctType a in new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Mechanical.DuctType))
                                            .Cast<Autodesk.Revit.DB.Mechanical.DuctType>()
                                        where a.Name.Equals(GlobalParameters.GetSavedCurrentDuctType_Молниезащита_Name(doc))
                                        select a)
                                            .ToArray()
                                            .FirstOrDefault();
                        }
                        catch
                        {

                        }
                        // Records whether the fallback was used. With a fallback type the size
                        // parameters are never written, so its ducts keep that type's own sizes.
                        bool ductTypeNotFound = ductType is null;
                        if (ductTypeNotFound)
                        {
                            // Fallback is the first duct type the collector returns.
                            ductType = new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Mechanical.DuctType))
                                            .Cast<Autodesk.Revit.DB.Mechanical.DuctType>()
                                            .ToArray()
                                            .FirstOrDefault();
                        }
                        // Plan views carry a generating level. Section views usually do not, so
                        // the first Level the collector yields is used instead.
                        Level level = uidoc.Document.ActiveView.GenLevel;
                        if (level is null)
                        {
                            // The order of the collector decides which level is used here, not
                            // elevation or name.
                            level = new FilteredElementCollector(doc).OfClass(typeof(Level)).ToArray().FirstOrDefault() as Level;
                        }

                        // Sizes are read from type parameters by name. A missing parameter falls
                        // back to 10 mm for width and height and to 8 mm for diameter.
                        double ductWidth = ductType.LookupParameter("ADSK_Размер_Ширина")?.AsDouble() ?? DoubleIntExtension.MMIntoFeet(10);
                        double ductHeight = ductType.LookupParameter("ADSK_Размер_Высота")?.AsDouble() ?? DoubleIntExtension.MMIntoFeet(10);
                        double ductDiameter = ductType.LookupParameter("ADSK_Размер_Диаметр")?.AsDouble() ?? DoubleIntExtension.MMIntoFeet(8);

                        // min 8mm
                        if (ductWidth < DoubleIntExtension.MMIntoFeet(8))
                        {
                            // A value below 8 mm is replaced by 10 mm, not raised to 8 mm. For
                            // example, a 5 mm width becomes 10 mm.
                            ductWidth = DoubleIntExtension.MMIntoFeet(10);
                        }
                        if (ductHeight < DoubleIntExtension.MMIntoFeet(8))
                        {
                            // Height follows the same rule as width: anything under 8 mm becomes
                            // 10 mm.
                            ductHeight = DoubleIntExtension.MMIntoFeet(10);
                        }
                        if (ductDiameter < DoubleIntExtension.MMIntoFeet(6))
                        {
                            // Diameter uses a lower threshold: anything under 6 mm becomes 8 mm.
                            ductDiameter = DoubleIntExtension.MMIntoFeet(8);
                        }

                        // Boundary loops of the region, in the region's own plane. They are used
                        // for the contour ducts and as the shape that every grid probe is
                        // intersected with.
                        IList<CurveLoop> cls = FRegion.GetBoundaries();

                        // Contour ducts are kept in boundary order because the elbow pass joins
                        // each duct with the one before it and the last with the first.
                        List<Duct> ductsContour = new List<Duct>();

                        // First transaction: one duct per straight edge of every loop. Arcs and
                        // other non-line curves get no duct.
                        using (Transaction t = new Transaction(doc, TransactName.RegionBoundaryCreate))
                        {
                            t.Start();

                            try
                            {
                                foreach (CurveLoop clsPart in cls)
                                {
                                    try
                                    {
                                        // Edges are visited in the loop's own order, so
                                        // consecutive entries in ductsContour share an endpoint
                                        // inside one loop.
                                        var partCurves = clsPart.ToArray();

                                        foreach (Curve curve in partCurves)
                                        {
                                            if (curve is Line l)
                                            {
                                                XYZ p1 = l.GetEndPoint(0);
                                                XYZ p2 = l.GetEndPoint(1);

                                                // Both edge endpoints are raised by
                                                // conductor_height. For example, an edge at Z = 0
                                                // with a 0.5 ft height gives a duct at Z = 0.5 ft.
                                                Duct newDuct = Duct.Create(
                                                        doc,
                                                        mst.Id,
                                                        ductType.Id,
                                                        level.Id,
                                                        new XYZ(p1.X, p1.Y, p1.Z + conductor_height),
                                                        new XYZ(p2.X, p2.Y, p2.Z + conductor_height)
                                                        );

                                                // Sizes are written only when the saved type was
                                                // found. The null-conditional skips parameters the
                                                // new duct does not have, such as diameter on a
                                                // rectangular type.
                                                if (!ductTypeNotFound) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.Set(ductWidth);
                                                if (!ductTypeNotFound) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.Set(ductHeight);
                                                if (!ductTypeNotFound) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.Set(ductDiameter);
                                                ductsContour.Add(newDuct);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure inside one loop stops only that loop. Ducts
                                        // already created in this transaction stay, because the
                                        // commit below still runs.
                                        AppMain.LoggerShow(ex.ToString(), null);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                AppMain.LoggerShow(ex.ToString(), null);
                            }

                            // The commit runs even after logged errors, so a partial contour is
                            // kept.
                            t.Commit();
                        }


                        // Grid ducts from either mode collect here, and the cross-fitting pass
                        // pairs them afterwards.
                        List<Duct> ducts = new List<Duct>();
                        // Plan mode: the grid is built from straight probe lines spaced across the
                        // region's bounding box.
                        if (view is ViewPlan)
                        {
                            using (Transaction t = new Transaction(doc, TransactName.DuctsCreateNew))
                            {
                                t.Start();

                                try
                                {
                                    Solid solidRegion = null;
                                    PlanarFace wallFace = null;
                                    // Uses the first Solid in the region geometry. Within it, the
                                    // last PlanarFace enumerated becomes wallFace, which is the
                                    // face each grid segment's midpoint is tested against.
                                    GeometryElement geoElmRegion = FRegion.get_Geometry(new Options());
                                    if (geoElmRegion != null)
                                    {
                                        foreach (GeometryObject obj in geoElmRegion)
                                        {
                                            if (obj is Solid solid)
                                            {
                                                solidRegion = solid;
                                                FaceArray faces = solidRegion.Faces;

                                                foreach (var elm in faces)
                                                {
                                                    if (elm is PlanarFace rface)
                                                    {
                                                        wallFace = rface;
                                                    }
                                                }
                                                // Stops after the first solid, so later geometry
                                                // objects are ignored.
                                                break;
                                            }
                                        }
                                    }

                                    // Logs the face area, or 0 when no planar face was found.
                                    AppMain.LoggerShow($"face.Area =  {wallFace?.Area ?? 0}", null);

                                    // Horizontal runs start one step above box.Min.Y and continue
                                    // while y <= box.Max.Y - 100 mm. The probe line is widened by
                                    // 100 mm past each side of the box, at Z = conductor_height +
                                    // level elevation. For example, with Y from 0 to 10 ft and a 3
                                    // ft step, y = 3, 6 and 9 (9 <= 9.67); 12 stops.
                                    if (make_horiz_conductors)
                                    {
                                        // ordinates
                                        for (double y = box.Min.Y + conductor_step_vert; y <= box.Max.Y - DoubleIntExtension.MMIntoFeet(100); y += conductor_step_vert)
                                        {
                                            // intersections with floor contours
                                            XYZ[] leftRightPts = Make4Me.Intersections(
                                                    new XYZ(box.Min.X - DoubleIntExtension.MMIntoFeet(100), y, conductor_height + view.GenLevel.Elevation),
                                                    new XYZ(box.Max.X + DoubleIntExtension.MMIntoFeet(100), y, conductor_height + view.GenLevel.Elevation),
                                                    cls
                                                    );
                                            // At least two crossing points are needed. Each
                                            // adjacent pair i-1, i is treated as a candidate
                                            // segment, since a probe can cross a concave or
                                            // multi-loop region several times.
                                            if (leftRightPts != null && leftRightPts.Count() > 1)
                                            {
                                                for (int i = 1; i < leftRightPts.Count(); i++)
                                                {
                                                    try
                                                    {
                                                        // Midpoint of the candidate segment. A vertical
                                                        // probe 10 ft up and down through it is tested
                                                        // against the region face, and Disjoint means the
                                                        // segment lies outside the region, for example
                                                        // across a notch, so no duct is made.
                                                        XYZ middleSegmentPoint = (leftRightPts[i - 1] + leftRightPts[i]) / 2;

                                                        Line middleSegment = Line.CreateBound(new XYZ(middleSegmentPoint.X, middleSegmentPoint.Y, middleSegmentPoint.Z - 10),
                                                                                                new XYZ(middleSegmentPoint.X, middleSegmentPoint.Y, middleSegmentPoint.Z + 10)
                                                                                                );
                                                        Lines.Add(middleSegment);
                                                        SetComparisonResult r = wallFace.Intersect(middleSegment);

                                                        bool createDuct = true;
                                                        if (r == SetComparisonResult.Disjoint)
                                                        {
                                                            createDuct = false;
                                                        }

                                                        if (createDuct)
                                                        {
                                                            // The ends come straight from the intersection
                                                            // points, which already carry the height and level
                                                            // elevation through the probe's Z, so they are not
                                                            // offset again.
                                                            Duct newDuct = Duct.Create(
                                                                doc,
                                                                mst.Id,
                                                                ductType.Id,
                                                                level.Id,
                                                                leftRightPts[i - 1],
                                                                leftRightPts[i]
                                                                );
                                                            ducts.Add(newDuct);

                                                            // End fittings are rotated about a vertical axis
                                                            // through their point, built from a 0.1 ft upward
                                                            // line. The start gets +90 degrees and the end -90
                                                            // degrees, so the two ends face opposite ways along
                                                            // the run.
                                                            FamilyInstance ductFitting1 = PutFitting(newDuct, leftRightPts[i - 1], view);
                                                            if (ductFitting1 != null) ElementTransformUtils.RotateElement(doc, ductFitting1.Id, Line.CreateBound(leftRightPts[i - 1] , new XYZ(leftRightPts[i - 1].X, leftRightPts[i - 1].Y, leftRightPts[i - 1].Z + 0.1)), Math.PI / 2);

                                                            FamilyInstance ductFitting2 = PutFitting(newDuct, leftRightPts[i], view);
                                                            if (ductFitting2 != null) ElementTransformUtils.RotateElement(doc, ductFitting2.Id, Line.CreateBound(leftRightPts[i] , new XYZ(leftRightPts[i].X, leftRightPts[i].Y, leftRightPts[i].Z + 0.1)), -Math.PI / 2);

                                                            // Same size rule as the contour ducts: written only
                                                            // when the saved type was found.
                                                            if (!ductTypeNotFound) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.Set(ductWidth);
                                                            if (!ductTypeNotFound) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.Set(ductHeight);
                                                            if (!ductTypeNotFound) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.Set(ductDiameter);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // One bad segment is logged and skipped, and the
                                                        // loop moves on to the next pair.
                                                        AppMain.LoggerShow(ex.ToString(), null);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Vertical runs mirror the horizontal ones along X, starting
                                    // one horizontal step in from box.Min.X and stopping 100 mm
                                    // short of box.Max.X.
                                    if (make_vert_conductors)
                                    {
                                        // ordinates
                                        for (double x = box.Min.X + conductor_step_horiz; x <= box.Max.X - DoubleIntExtension.MMIntoFeet(100); x += conductor_step_horiz)
                                        {
                                            // intersections with floor contours
                                            XYZ[] topBottomPts = Make4Me.Intersections(
                                                    new XYZ(x, box.Min.Y - DoubleIntExtension.MMIntoFeet(100), conductor_height + view.GenLevel.Elevation),
                                                    new XYZ(x, box.Max.Y + DoubleIntExtension.MMIntoFeet(100), conductor_height + view.GenLevel.Elevation),
                                                    cls
                                                    );
                                            // Adjacent crossing pairs along X again become
                                            // candidate segments.
                                            if (topBottomPts != null && topBottomPts.Count() > 1)
                                            {
                                                for (int i = 1; i < topBottomPts.Count(); i++)
                                                {
                                                    try
                                                    {
                                                        // The inside test is the same as for horizontal
                                                        // runs: a vertical probe through the midpoint
                                                        // against the region face.
                                                        XYZ middleSegmentPoint = (topBottomPts[i - 1] + topBottomPts[i]) / 2;

                                                        Line middleSegment = Line.CreateBound(new XYZ(middleSegmentPoint.X, middleSegmentPoint.Y, middleSegmentPoint.Z - 10),
                                                                                                new XYZ(middleSegmentPoint.X, middleSegmentPoint.Y, middleSegmentPoint.Z + 10)
                                                                                                );
                                                        Lines.Add(middleSegment);
                                                        SetComparisonResult r = wallFace.Intersect(middleSegment);

                                                        bool createDuct = true;
                                                        if (r == SetComparisonResult.Disjoint)
                                                        {
                                                            createDuct = false;
                                                        }

                                                        if (createDuct)
                                                        {
                                                            // The duct runs between the two crossing points at
                                                            // their existing Z.
                                                            Duct newDuct = Duct.Create(
                                                                doc,
                                                                mst.Id,
                                                                ductType.Id,
                                                                level.Id,
                                                                topBottomPts[i - 1],
                                                                topBottomPts[i]
                                                                );
                                                            ducts.Add(newDuct);

                                                            // Vertical-run fittings get different turns from
                                                            // horizontal ones: the start is turned by pi about
                                                            // the vertical axis, and the end by 0, which leaves
                                                            // it as placed.
                                                            FamilyInstance ductFitting1 = PutFitting(newDuct, topBottomPts[i - 1], view);

                                                            if (ductFitting1 != null) ElementTransformUtils.RotateElement(doc, ductFitting1.Id, Line.CreateBound(topBottomPts[i - 1] , new XYZ(topBottomPts[i - 1].X, topBottomPts[i - 1].Y, topBottomPts[i - 1].Z + 0.1)), Math.PI);

                                                            FamilyInstance ductFitting2 = PutFitting(newDuct, topBottomPts[i], view);
                                                            if (ductFitting2 != null) ElementTransformUtils.RotateElement(doc, ductFitting2.Id, Line.CreateBound(topBottomPts[i] , new XYZ(topBottomPts[i].X, topBottomPts[i].Y, topBottomPts[i].Z + 0.1)), 0);

                                                            // Sizes are applied only when the saved duct type
                                                            // was found.
                                                            if (!ductTypeNotFound) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.Set(ductWidth);
                                                            if (!ductTypeNotFound) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.Set(ductHeight);
                                                            if (!ductTypeNotFound) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.Set(ductDiameter);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Errors for one segment are logged and the
                                                        // remaining pairs are still processed.
                                                        AppMain.LoggerShow(ex.ToString(), null);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // An error outside the segment loops ends the plan grid, but
                                    // the commit below keeps the ducts already made.
                                    AppMain.LoggerShow(ex.ToString(), null);
                                }

                                // The plan grid is committed here, before the fitting passes read
                                // it.
                                t.Commit();
                            }

                        }
                        else if (view is ViewSection vsection)
                        {
                            // editable region boundary
                            List<Line> regionLinesVert = new List<Line>();
                            // Crop-shape edges are dealt alternately into two groups: the first
                            // and third to regionLinesVert, the second and fourth to
                            // regionLinesHor. For a four-sided crop each group holds two opposite
                            // edges.
                            List<Line> regionLinesHor = new List<Line>();
                            bool isVert = true;

                            // The annotation crop shape gives the section's visible boundary as
                            // model curves in the view plane.
                            ViewCropRegionShapeManager crsm = view.GetCropRegionShapeManager();
                            if (crsm != null)
                            {
                                CurveLoop cs = crsm.GetAnnotationCropShape();
                                if (cs != null)
                                {
                                    foreach (var cscurv in cs)
                                    {
                                        // A curve that is not a Line is stored as null.
                                        Line l = cscurv as Line;
                                        if (isVert)
                                        {
                                            regionLinesVert.Add(l);
                                            isVert = false;
                                        }
                                        else
                                        {
                                            regionLinesHor.Add(l);
                                            isVert = true;
                                        }
                                    }
                                }
                            }

                            List<Line> linesVert = new List<Line>();
                            try
                            {
                                // Builds lines between the two edges of the first group. The
                                // second edge is reversed so both run the same way. Steps =
                                // truncate((L1 - 200 mm) / step), and the leftover is split
                                // evenly. For example, L1 = 10 ft and step = 3 ft give 3 steps and
                                // a leftover of 0.344 ft, so the points sit at 0.5, 3.5 and 6.5 ft
                                // along the edge.
                                if (conductor_step_vert != 0)
                                {
                                    double lVLength1 = regionLinesVert[0].Length;
                                    double lVLength2 = regionLinesVert[1].Length;
                                    Line line1 = Line.CreateBound(regionLinesVert[0].GetEndPoint(0), regionLinesVert[0].GetEndPoint(1));
                                    Line line2 = Line.CreateBound(regionLinesVert[1].GetEndPoint(1), regionLinesVert[1].GetEndPoint(0));
                                    double contDist = DoubleIntExtension.MMIntoFeet(100);
                                    // The step count comes from the first edge only. The second
                                    // edge uses the same count but centres it with its own
                                    // leftover, dist2.
                                    int vertSteps = (int)Math.Truncate((lVLength1 - 2 * contDist) / conductor_step_vert);
                                    double dist1 = lVLength1 - 2 * contDist - vertSteps * conductor_step_vert;
                                    double dist2 = lVLength2 - 2 * contDist - vertSteps * conductor_step_vert;

                                    for (int i = 0; i < vertSteps; i++)
                                    {
                                        // Evaluate is called with normalized parameters, so the
                                        // distance is divided by the edge length to give a value
                                        // in the 0 to 1 range.
                                        XYZ p1 = line1.Evaluate((contDist + dist1 / 2 + conductor_step_vert * i) / lVLength1, true);
                                        XYZ p2 = line2.Evaluate((contDist + dist2 / 2 + conductor_step_vert * i) / lVLength2, true);
                                        linesVert.Add(Line.CreateBound(p1, p2));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // If the group has fewer than two edges, indexing throws here. The
                                // error is logged and linesVert stays empty.
                                AppMain.LoggerShow(ex.ToString(), null);
                            }

                            List<Line> linesHor = new List<Line>();
                            try
                            {
                                // Builds the same kind of lines between the two edges of the
                                // second group, using the horizontal step.
                                if (conductor_step_horiz != 0)
                                {
                                    double lHLength1 = regionLinesHor[0].Length;
                                    double lHLength2 = regionLinesHor[1].Length;
                                    Line line1 = Line.CreateBound(regionLinesHor[0].GetEndPoint(0), regionLinesHor[0].GetEndPoint(1));
                                    Line line2 = Line.CreateBound(regionLinesHor[1].GetEndPoint(1), regionLinesHor[1].GetEndPoint(0));
                                    double contDist = DoubleIntExtension.MMIntoFeet(100);
                                    // For example, edges of 8 ft with a 2 ft step give
                                    // truncate(7.344 / 2) = 3 lines, centred with a 0.672 ft
                                    // leftover split 0.336 ft per side.
                                    int horSteps = (int)Math.Truncate((lHLength1 - 2 * contDist) / conductor_step_horiz);
                                    double dist1 = lHLength1 - 2 * contDist - horSteps * conductor_step_horiz;
                                    double dist2 = lHLength2 - 2 * contDist - horSteps * conductor_step_horiz;

                                    for (int i = 0; i < horSteps; i++)
                                    {
                                        XYZ p1 = line1.Evaluate((contDist + dist1 / 2 + conductor_step_horiz * i) / lHLength1, true);
                                        XYZ p2 = line2.Evaluate((contDist + dist2 / 2 + conductor_step_horiz * i) / lHLength2, true);
                                        linesHor.Add(Line.CreateBound(p1, p2));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Missing edges or a zero-length edge end up here, leaving
                                // linesHor empty.
                                AppMain.LoggerShow(ex.ToString(), null);
                            }

                            // Section mode creates its grid ducts in one transaction, under the
                            // same name as plan mode.
                            using (Transaction t = new Transaction(doc, TransactName.DuctsCreateNew))
                            {
                                t.Start();

                                try
                                {
                                    Solid solidRegion = null;
                                    PlanarFace wallFace = null;
                                    // Picks the face the same way as plan mode: the last planar
                                    // face of the first solid.
                                    GeometryElement geoElmRegion = FRegion.get_Geometry(new Options());
                                    if (geoElmRegion != null)
                                    {
                                        foreach (GeometryObject obj in geoElmRegion)
                                        {
                                            if (obj is Solid solid)
                                            {
                                                solidRegion = solid;
                                                FaceArray faces = solidRegion.Faces;

                                                foreach (var elm in faces)
                                                {
                                                    if (elm is PlanarFace rface)
                                                    {
                                                        wallFace = rface;
                                                    }
                                                }
                                                break;
                                            }
                                        }
                                    }

                                    AppMain.LoggerShow($"face.Area =  {wallFace?.Area ?? 0}", null);

                                    // Vertical conductors come from linesHor, the lines built with
                                    // the horizontal step. Each line is intersected with the
                                    // region boundary loops.
                                    if (make_vert_conductors)
                                    {
                                        foreach (Line l in linesHor)
                                        {
                                            // intersections with floor contours
                                            XYZ[] leftRightPts = Make4Me.Intersections(
                                                    l,
                                                    cls
                                                    );

                                            // Adjacent pairs of crossing points again become
                                            // candidate segments.
                                            if (leftRightPts != null && leftRightPts.Count() > 1)
                                            {
                                                for (int i = 1; i < leftRightPts.Count(); i++)
                                                {
                                                    try
                                                    {
                                                        XYZ middleSegmentPoint = (leftRightPts[i - 1] + leftRightPts[i]) / 2;

                                                        // The region lies in the view plane, so the inside
                                                        // test uses an unbound line through the midpoint
                                                        // along the view direction instead of a vertical
                                                        // one.
                                                        Line middleSegment = Line.CreateUnbound(middleSegmentPoint, view.ViewDirection);
                                                        Lines.Add(middleSegment);
                                                        SetComparisonResult r = wallFace.Intersect(middleSegment);

                                                        bool createDuct = true;
                                                        if (r == SetComparisonResult.Disjoint)
                                                        {
                                                            createDuct = false;
                                                        }

                                                        if (createDuct)
                                                        {
                                                            // The section duct uses the intersection points as
                                                            // they are, with no height offset, because
                                                            // conductor_height is zero in sections.
                                                            Duct newDuct = Duct.Create(
                                                                doc,
                                                                mst.Id,
                                                                ductType.Id,
                                                                level.Id,
                                                                leftRightPts[i - 1],
                                                                leftRightPts[i]
                                                                );
                                                            ducts.Add(newDuct);

                                                            FamilyInstance ductFitting1 = PutFitting(newDuct, leftRightPts[i - 1], view);

                                                            if (ductFitting1 != null)
                                                            {
                                                                // Tilts the fitting into the view plane. angle1X is
                                                                // the angle from the view direction to Z, and
                                                                // angle1Z is the angle from its horizontal
                                                                // projection to -Y, negated when X < 0. For example,
                                                                // direction (1,0,0) gives 90 and 90 degrees;
                                                                // (0,-1,0) gives 90 and 0, so the Z turn is skipped.
                                                                double angle1X = view.ViewDirection.AngleTo(XYZ.BasisZ);
                                                                double angle1Z = new XYZ(view.ViewDirection.X, view.ViewDirection.Y, 0).Normalize().AngleTo(-XYZ.BasisY);
                                                                if (view.ViewDirection.X < 0) angle1Z = -angle1Z;
                                                                AppMain.LoggerShow($"vert i-1 angleX: {angle1X * 180 / Math.PI}", null);
                                                                AppMain.LoggerShow($"vert i-1 angleZ: {angle1Z * 180 / Math.PI}", null);

                                                                // The X rotation is applied before the Z rotation,
                                                                // each about an axis through the fitting point. A
                                                                // zero angle skips its call.
                                                                if (angle1X != 0) ElementTransformUtils.RotateElement(doc, ductFitting1.Id, Line.CreateUnbound(leftRightPts[i - 1] , XYZ.BasisX), angle1X);
                                                                if (angle1Z != 0) ElementTransformUtils.RotateElement(doc, ductFitting1.Id, Line.CreateUnbound(leftRightPts[i - 1] , XYZ.BasisZ), angle1Z);

                                                                // Only the start fitting gets this extra half turn
                                                                // about the view direction, so it faces the opposite
                                                                // way from the end fitting.
                                                                ElementTransformUtils.RotateElement(doc, ductFitting1.Id, Line.CreateUnbound(leftRightPts[i - 1] , view.ViewDirection), Math.PI);


                                                            }

                                                            FamilyInstance ductFitting2 = PutFitting(newDuct, leftRightPts[i], view);

                                                            if (ductFitting2 != null)
                                                            {
                                                                // The end fitting gets the same two tilts as the
                                                                // start fitting but no half turn.
                                                                double angle2X = view.ViewDirection.AngleTo(XYZ.BasisZ);
                                                                double angle2Z = new XYZ(view.ViewDirection.X, view.ViewDirection.Y, 0).Normalize().AngleTo(-XYZ.BasisY);
                                                                if (view.ViewDirection.X < 0) angle2Z = -angle2Z;
                                                                AppMain.LoggerShow($"hor i angleX: {angle2X * 180 / Math.PI}", null);
                                                                AppMain.LoggerShow($"hor i angleZ: {angle2Z * 180 / Math.PI}", null);

                                                                if (angle2X != 0) ElementTransformUtils.RotateElement(doc, ductFitting2.Id, Line.CreateUnbound(leftRightPts[i] , XYZ.BasisX), angle2X);
                                                                if (angle2Z != 0) ElementTransformUtils.RotateElement(doc, ductFitting2.Id, Line.CreateUnbound(leftRightPts[i] , XYZ.BasisZ), angle2Z);


                                                            }

                                                            // Sizes are written only when the saved duct type
                                                            // was found.
                                                            if (!ductTypeNotFound) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.Set(ductWidth);
                                                            if (!ductTypeNotFound) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.Set(ductHeight);
                                                            if (!ductTypeNotFound) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.Set(ductDiameter);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed segment is logged and the next pair is
                                                        // tried.
                                                        AppMain.LoggerShow(ex.ToString(), null);
                                                    }
                                                }
                                            }
                                        }
                                    }


                                    if (make_horiz_conductors)
                                    {
                                        // Horizontal conductors come from linesVert, the lines
                                        // built with the vertical step.
                                        foreach (Line l in linesVert)
                                        {
                                            // intersections with floor contours
                                            XYZ[] topBottomPts = Make4Me.Intersections(
                                                    l,
                                                    cls
                                                    );

                                            if (topBottomPts != null && topBottomPts.Count() > 1)
                                            {
                                                for (int i = 1; i < topBottomPts.Count(); i++)
                                                {
                                                    try
                                                    {
                                                        XYZ middleSegmentPoint = (topBottomPts[i - 1] + topBottomPts[i]) / 2;

                                                        // Same inside test as above: a line through the
                                                        // midpoint along the view direction, checked against
                                                        // the region face.
                                                        Line middleSegment = Line.CreateUnbound(middleSegmentPoint, view.ViewDirection);
                                                        Lines.Add(middleSegment);
                                                        SetComparisonResult r = wallFace.Intersect(middleSegment);

                                                        bool createDuct = true;
                                                        if (r == SetComparisonResult.Disjoint)
                                                        {
                                                            createDuct = false;
                                                        }

                                                        if (createDuct)
                                                        {
                                                            Duct newDuct = Duct.Create(
                                                                doc,
                                                                mst.Id,
                                                                ductType.Id,
                                                                level.Id,
                                                                topBottomPts[i - 1],
                                                                topBottomPts[i]
                                                                );
                                                            ducts.Add(newDuct);

                                                            FamilyInstance ductFitting1 = PutFitting(newDuct, topBottomPts[i - 1], view);

                                                            if (ductFitting1 != null)
                                                            {
                                                                LocationCurve ductLocationCurve1 = newDuct.Location as LocationCurve;
                                                                Line ductLine1 = ductLocationCurve1.Curve as Line;
                                                                XYZ ductVector1 = ductLine1.Direction;
                                                                double angle1X = view.ViewDirection.AngleTo(XYZ.BasisZ);
                                                                double angle1Z = new XYZ(view.ViewDirection.X, view.ViewDirection.Y, 0).Normalize().AngleTo(-XYZ.BasisY);
                                                                if (view.ViewDirection.X < 0) angle1Z = -angle1Z;
                                                                AppMain.LoggerShow($"hor i-1 angleX: {angle1X * 180 / Math.PI}", null);
                                                                AppMain.LoggerShow($"hor i-1 angleZ: {angle1Z * 180 / Math.PI}", null);

                                                                // After the two tilts, a quarter turn about the view
                                                                // direction aligns the fitting with runs in this
                                                                // direction. The sign depends on whether the view
                                                                // direction's X and Y equal (0,1) or (1,0) within
                                                                // 0.0001. For example, (1,0,0) matches and gives +90
                                                                // degrees, while (-1,0,0) does not and gives -90
                                                                // degrees.
                                                                if (angle1X != 0) ElementTransformUtils.RotateElement(doc, ductFitting1.Id, Line.CreateUnbound(topBottomPts[i - 1] , XYZ.BasisX), angle1X);
                                                                if (angle1Z != 0) ElementTransformUtils.RotateElement(doc, ductFitting1.Id, Line.CreateUnbound(topBottomPts[i - 1] , XYZ.BasisZ), angle1Z);
                                                                if (new XYZ(0, 1, view.ViewDirection.Z).DistanceTo(view.ViewDirection) < 0.0001 ||
                                                                   new XYZ(1, 0, view.ViewDirection.Z).DistanceTo(view.ViewDirection) < 0.0001)
                                                                {
                                                                    ElementTransformUtils.RotateElement(doc, ductFitting1.Id, Line.CreateUnbound(topBottomPts[i - 1] , view.ViewDirection), Math.PI / 2);
                                                                }
                                                                else
                                                                {
                                                                    ElementTransformUtils.RotateElement(doc, ductFitting1.Id, Line.CreateUnbound(topBottomPts[i - 1] , view.ViewDirection), -Math.PI / 2);
                                                                }
                                                            }

                                                            FamilyInstance ductFitting2 = PutFitting(newDuct, topBottomPts[i], view);

                                                            if (ductFitting2 != null)
                                                            {
                                                                LocationCurve ductLocationCurve2 = newDuct.Location as LocationCurve;
                                                                Line ductLine2 = ductLocationCurve2.Curve as Line;
                                                                XYZ ductVector2 = ductLine2.Direction;
                                                                double angle2X = view.ViewDirection.AngleTo(XYZ.BasisZ);
                                                                double angle2Z = new XYZ(view.ViewDirection.X, view.ViewDirection.Y, 0).Normalize().AngleTo(-XYZ.BasisY);
                                                                if (view.ViewDirection.X < 0) angle2Z = -angle2Z;
                                                                AppMain.LoggerShow($"hor i angleX: {angle2X * 180 / Math.PI}", null);
                                                                AppMain.LoggerShow($"hor i angleZ: {angle2Z * 180 / Math.PI}", null);

                                                                // The end fitting uses the same tilts with the
                                                                // quarter-turn signs reversed relative to the start
                                                                // fitting.
                                                                if (angle2X != 0) ElementTransformUtils.RotateElement(doc, ductFitting2.Id, Line.CreateUnbound(topBottomPts[i] , XYZ.BasisX), angle2X);
                                                                if (angle2Z != 0) ElementTransformUtils.RotateElement(doc, ductFitting2.Id, Line.CreateUnbound(topBottomPts[i] , XYZ.BasisZ), angle2Z);
                                                                if (new XYZ(0, 1, view.ViewDirection.Z).DistanceTo(view.ViewDirection) < 0.0001 ||
                                                                   new XYZ(1, 0, view.ViewDirection.Z).DistanceTo(view.ViewDirection) < 0.0001)
                                                                {
                                                                    ElementTransformUtils.RotateElement(doc, ductFitting2.Id, Line.CreateUnbound(topBottomPts[i] , view.ViewDirection), -Math.PI / 2);
                                                                }
                                                                else
                                                                {
                                                                    ElementTransformUtils.RotateElement(doc, ductFitting2.Id, Line.CreateUnbound(topBottomPts[i] , view.ViewDirection), Math.PI / 2);
                                                                }
                                                            }

                                                            // Sizes are written only when the saved duct type
                                                            // was found.
                                                            if (!ductTypeNotFound) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.Set(ductWidth);
                                                            if (!ductTypeNotFound) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.Set(ductHeight);
                                                            if (!ductTypeNotFound) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.Set(ductDiameter);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        AppMain.LoggerShow(ex.ToString(), null);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // An error outside the per-segment handlers ends the section
                                    // grid, and what was created so far is committed.
                                    AppMain.LoggerShow(ex.ToString(), null);
                                }

                                t.Commit();
                            }
                        }


                        // заполняем соединения воздуховодов
                        using (Transaction t = new Transaction(doc, TransactName.CreateFittings))
                        {
                            // Elbow pass. Each contour duct is paired with the one before it, and
                            // a pair qualifies only when their directions are perpendicular, that
                            // is when |angle/pi - 0.5| < 1e-5, or 90 degrees. Connectors closer
                            // than 0.01 ft are joined by an elbow.
                            t.Start();

                            Autodesk.Revit.Creation.Document symbol = doc.Create;

                            try
                            {
                                // ductsContour joins all loops end to end, so a pair can straddle
                                // two loops. The connector distance check stops such pairs from
                                // being joined unless they touch.
                                for (int i = 1; i < ductsContour.Count(); i++)
                                {
                                    var connuroz_1 = ductsContour[i - 1].ConnectorManager.Connectors;
                                    var connuroz = ductsContour[i].ConnectorManager.Connectors;
                                    double angle = (((LocationCurve)ductsContour[i - 1].Location).Curve as Line).Direction.AngleTo((((LocationCurve)ductsContour[i].Location).Curve as Line).Direction);

                                    AppMain.LoggerShow("angle = " + (angle / Math.PI).ToString(), null);
                                    // Collinear neighbours (0 degrees) and oblique neighbours get
                                    // no elbow.
                                    if (Math.Abs(Math.Abs(angle / Math.PI) - 0.5) < 0.00001)
                                    {
                                        foreach (Connector connectorRing in connuroz_1)
                                        {
                                            foreach (Connector connectorPipe in connuroz)
                                            {
                                                if (connectorRing.Origin.DistanceTo(connectorPipe.Origin) < 0.01)
                                                {
                                                    try
                                                    {
                                                        // A failed elbow is logged, and the search continues
                                                        // with the other connector pairs.
                                                        FamilyInstance fitting = symbol.NewElbowFitting(connectorPipe, connectorRing);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        AppMain.LoggerShow(ex.ToString(), null);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Closes the loop by pairing the first contour duct with the last.
                                // With an empty list this indexing throws, which rolls back the
                                // pass.
                                var connur1 = ductsContour[0].ConnectorManager.Connectors;
                                var connur2 = ductsContour[ductsContour.Count - 1].ConnectorManager.Connectors;
                                double angle2 = (((LocationCurve)ductsContour[0].Location).Curve as Line).Direction.AngleTo((((LocationCurve)ductsContour[ductsContour.Count - 1].Location).Curve as Line).Direction);

                                // The same 90-degree test and connector matching are applied to
                                // the closing pair.
                                if (Math.Abs(Math.Abs(angle2 / Math.PI) - 0.5) < 0.00001)
                                {
                                    foreach (Connector connectorRing in connur1)
                                    {
                                        foreach (Connector connectorPipe in connur2)
                                        {
                                            if (connectorRing.Origin.DistanceTo(connectorPipe.Origin) < 0.01)
                                            {
                                                try
                                                {
                                                    FamilyInstance fitting = symbol.NewElbowFitting(connectorPipe, connectorRing);
                                                }
                                                catch (Exception ex)
                                                {
                                                    AppMain.LoggerShow(ex.ToString(), null);
                                                }
                                            }
                                        }
                                    }
                                }

                                t.Commit();
                            }
                            catch (Exception ex)
                            {
                                // An error outside the per-elbow handlers rolls back every elbow
                                // created in this pass.
                                t.RollBack();
                                AppMain.LoggerShow(ex.ToString(), null);
                            }
                        }


                        using (Transaction t = new Transaction(doc, TransactName.CreateCrossFittings))
                        {
                            // Cross pass. Every ordered pair of distinct grid ducts is checked,
                            // and perpendicular pairs are intersected along their location lines.
                            // Each pair is met twice, but the second visit finds the cross already
                            // placed and PutCrossFitting returns null.
                            t.Start();

                            foreach (Duct duct1 in ducts)
                            {
                                foreach (Duct duct2 in ducts)
                                {
                                    if (duct1 == duct2) continue;

                                    Line l1 = (Line)((LocationCurve)duct1.Location).Curve;
                                    Line l2 = (Line)((LocationCurve)duct2.Location).Curve;
                                    double angle = l1.Direction.AngleTo(l2.Direction);

                                    if (Math.Abs(Math.Abs(angle / Math.PI) - 0.5) < 0.00001)
                                    {
                                        // The out array is null when the two lines do not meet, so
                                        // parallel-offset or non-overlapping ducts are skipped.
                                        var intersectionResultArray1 = ((Curve)l1).Intersect(l2, out var intersectionResultArray);
                                        if (intersectionResultArray != null)
                                        {
                                            foreach (IntersectionResult intersection in intersectionResultArray)
                                            {
                                                XYZ point = intersection.XYZPoint;

                                                // The cross is placed on duct1 at the intersection
                                                // point. The returned instance is null when a cross
                                                // already exists there or the placement fails.
                                                FamilyInstance ductFitting = PutCrossFitting(duct1, point);

                                                if (ductFitting != null)
                                                {
                                                    // The cross gets the same view-based X and Z tilts
                                                    // as the section end fittings. In plan the view
                                                    // direction is vertical.
                                                    double angle1X = view.ViewDirection.AngleTo(XYZ.BasisZ);
                                                    double angle1Z = new XYZ(view.ViewDirection.X, view.ViewDirection.Y, 0).Normalize().AngleTo(-XYZ.BasisY);
                                                    if (view.ViewDirection.X < 0) angle1Z = -angle1Z;
                                                    AppMain.LoggerShow($"hor i angleX: {angle1X * 180 / Math.PI}", null);
                                                    AppMain.LoggerShow($"hor i angleZ: {angle1Z * 180 / Math.PI}", null);

                                                    if (angle1X != 0) ElementTransformUtils.RotateElement(doc, ductFitting.Id, Line.CreateUnbound(point, XYZ.BasisX), angle1X);
                                                    if (angle1Z != 0) ElementTransformUtils.RotateElement(doc, ductFitting.Id, Line.CreateUnbound(point, XYZ.BasisZ), angle1Z);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // The cross pass commits with no surrounding try block, so an
                            // exception from it goes to the outer catch below.
                            t.Commit();
                        }


                    }
                    catch (Exception ex)
                    {
                        // An error anywhere in the build is logged. Region deletion below still
                        // runs, so the drawn region never stays in the model.
                        AppMain.LoggerShow(ex.ToString(), null);
                    }

                    // удаление региона
                    using (Transaction t = new Transaction(doc, TransactName.RegionDelete))
                    {
                        // The region is removed in its own transaction after all stages, because
                        // every stage reads its geometry or boundaries.
                        t.Start();

                        try
                        {
                            // doc.Delete returns the ids of everything removed, including
                            // dependent elements, and these are logged.
                            var list = doc.Delete(new List<ElementId>() { FRegion.Id });
                            if (list != null) AppMain.LoggerShow(string.Join(", ", list), null);
                        }
                        catch (Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString(), null);
                        }

                        t.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Регистрация добавления в документ нового регона из геометрических примитивов
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_DocumentChanged(object sender, Autodesk.Revit.DB.Events.DocumentChangedEventArgs e)
        {
            // Runs on the first document change after Execute and then detaches itself, so only
            // the change that the drawn region produces is seen. When several filled regions
            // arrive in that change, the last one enumerated wins.
            Autodesk.Revit.ApplicationServices.Application app = sender as Autodesk.Revit.ApplicationServices.Application;

            if (app != null)
            {
                app.DocumentChanged -= Application_DocumentChanged;

                // Only added elements are examined, so modified or deleted elements do not affect
                // FRegion.
                ICollection<ElementId> ids = e.GetAddedElementIds();

                foreach (ElementId id in ids)
                {
                    FilledRegion element = e.GetDocument().GetElement(id) as FilledRegion;
                    if (element != null)
                    {
                        // Logs the region's name before storing it for the idling handler.
                        AppMain.LoggerShow(element.Name, null);
                        FRegion = element;
                    }
                }
            }
        }

        /// <summary>
        /// Places the first Junctions routing-preference fitting of the duct's type at point, on
        /// the duct's level and with default orientation; callers rotate it afterwards. It returns
        /// null when a fitting of that family already sits within 0.01 ft, when the part is not a
        /// FamilySymbol, or on any exception.
        /// </summary>
        private FamilyInstance PutFitting(Duct duct, XYZ point, View view, bool right = true)
        {
            int axis = 1;
            if (right == false)
            {
                axis = -1;
            }

            try
            {
                Level level = duct.Document.GetElement(duct.LevelId) as Level;

                DuctType ductType = duct.DuctType;

                RoutingPreferenceManager routingPreferenceManager = ductType.RoutingPreferenceManager;
                // Index 0 is the first rule of the Junctions group. If the group has no rules, the
                // call throws, the error is logged and the method returns null.
                RoutingPreferenceRule routingPreferenceRule = routingPreferenceManager.GetRule(RoutingPreferenceRuleGroupType.Junctions, 0);

                ElementId fittingTypeId = routingPreferenceRule.MEPPartId;

                Element fittingSymbol = duct.Document.GetElement(fittingTypeId);

                if (fittingSymbol is FamilySymbol fs)
                {
                    // The duplicate check stops a second fitting at a point shared by two runs,
                    // such as a crossing reached from both sides.
                    if (!IsFittingInPoint(duct, fs, point))
                    {
                        // Placement uses the point and the level only. Rotation is left to the
                        // caller, which knows the run direction.
                        return duct.Document.Create.NewFamilyInstance(
                                        point,
                                        fs,
                                        level,
                                        Autodesk.Revit.DB.Structure.StructuralType.NonStructural
                                        );
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the method falls through to return null.
                AppMain.LoggerShow(ex.ToString() ?? "", null);
            }

            return null;
        }

        /// <summary>
        /// Places a cross fitting at point. It takes the first Crosses rule's family and skips the
        /// point if a cross of that family is already there. Otherwise it deletes any junction
        /// fitting of the first Junctions family at that point, which PutFitting may have placed at
        /// a run end, and then inserts the cross.
        /// </summary>
        private FamilyInstance PutCrossFitting(Duct duct, XYZ point)
        {
            try
            {
                Level level = duct.Document.GetElement(duct.LevelId) as Level;

                DuctType ductType = duct.DuctType;

                RoutingPreferenceManager routingPreferenceManager = ductType.RoutingPreferenceManager;
                // Both rule groups are read at index 0. An empty group throws, and the method logs
                // and returns null.
                RoutingPreferenceRule rRule = routingPreferenceManager.GetRule(RoutingPreferenceRuleGroupType.Crosses, 0);
                RoutingPreferenceRule lRule = routingPreferenceManager.GetRule(RoutingPreferenceRuleGroupType.Junctions, 0);

                ElementId rFittingTypeId = rRule.MEPPartId;
                ElementId lFittingTypeId = lRule.MEPPartId;

                Element rFittingSymbol = duct.Document.GetElement(rFittingTypeId);
                Element lFittingSymbol = duct.Document.GetElement(lFittingTypeId);

                LocationCurve locationCurve = duct.Location as LocationCurve;
                var line = locationCurve.Curve as Line;
                // The duct's direction is passed as the reference direction, so the cross is
                // aligned with duct1.
                var vector = line.Direction;

                if (rFittingSymbol is FamilySymbol rfs)
                {
                    if (GetFittingInPoint(duct, rfs, point) is null)
                    {
                        if (lFittingSymbol is FamilySymbol lfs)
                        {
                            var f = GetFittingInPoint(duct, lfs, point);
                            if (f != null)
                            {
                                // Removing the junction first keeps one fitting per point, the
                                // cross, instead of stacking two.
                                duct.Document.Delete(f.Id);
                            }
                        }


                        // This overload takes a reference direction and the level as host, unlike
                        // PutFitting, which places by point and level only.
                        return duct.Document.Create.NewFamilyInstance(
                                        point,
                                        rfs,
                                        vector,
                                        level,
                                        Autodesk.Revit.DB.Structure.StructuralType.NonStructural
                                        );
                    }
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString() ?? "", null);
            }

            return null;
        }

        /// <summary>
        /// Does the same work as the cross placement but inside its own transaction named "put
        /// fitting", with a failures preprocessor attached. It can only be started when no other
        /// transaction is open on the document.
        /// </summary>
        private FamilyInstance PutFittingInPoint(Duct duct, XYZ point)
        {
            MessageDescriptionGatheringPreprocessor preprocessor = new MessageDescriptionGatheringPreprocessor();
            FamilyInstance fitting = null;

            Level level = duct.Document.GetElement(duct.LevelId) as Level;

            try
            {
                using (Transaction transaction = new Transaction(duct.Document, "put fitting"))
                {
                    FailureHandlingOptions myOptions = transaction.GetFailureHandlingOptions();
                    myOptions.SetFailuresPreprocessor(preprocessor);
                    // The failure options must be set before Start for the preprocessor to handle
                    // failures raised while this transaction commits.
                    transaction.SetFailureHandlingOptions(myOptions);

                    transaction.Start();

                    try
                    {
                        DuctType ductType = duct.DuctType;

                        RoutingPreferenceManager routingPreferenceManager = ductType.RoutingPreferenceManager;
                        // Uses the first Crosses rule, the same family PutCrossFitting places.
                        RoutingPreferenceRule routingPreferenceRule = routingPreferenceManager.GetRule(RoutingPreferenceRuleGroupType.Crosses, 0);

                        ElementId fittingTypeId = routingPreferenceRule.MEPPartId;

                        Element fittingSymbol = duct.Document.GetElement(fittingTypeId);

                        if (fittingSymbol is FamilySymbol fs)
                        {
                            if (!IsFittingInPoint(duct, fs, point))
                            {
                                var fittingInstance = duct.Document.Create.NewFamilyInstance(
                                        point,
                                        fs,
                                        level,
                                        Autodesk.Revit.DB.Structure.StructuralType.NonStructural
                                        );
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString() ?? "", null);
                    }

                    // The commit runs even after a logged error inside, so any instance created
                    // before the error stays.
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString() ?? "", null);
            }

            return fitting;
        }

        /// <summary>
        /// Returns true when any placed instance of the same family, of any type, has its location
        /// point within 0.01 ft of point. It compares by family name, so different types of one
        /// family count as a match. Any exception during the scan is logged and the result is
        /// false.
        /// </summary>
        public bool IsFittingInPoint(Duct duct, FamilySymbol fittingSymbol, XYZ point)
        {
            var res = false;
            try
            {
                var f = new FilteredElementCollector(duct.Document)
                .OfClass(typeof(FamilyInstance))
                .WhereElementIsNotElementType();

                List<FamilyInstance> fittings = new List<FamilyInstance>();

                foreach (var item in f)
                {
                    if (item is FamilyInstance fi)
                    {
                        // Matching is by family name rather than symbol id, so every type of that
                        // family is included.
                        if (fi.Symbol.FamilyName.Equals(fittingSymbol.FamilyName))
                        {
                            fittings.Add(fi);
                        }
                    }
                }

                foreach (var item in fittings)
                {
                    LocationPoint locPoint = item.Location as LocationPoint;
                    // Returns on the first match. The 0.01 ft tolerance is about 3 mm.
                    if (point.DistanceTo(locPoint.Point) < 0.01) return true;
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString() ?? "", null);
            }

            return res;
        }

        /// <summary>
        /// Works like IsFittingInPoint but returns the first matching instance in collector order,
        /// or null if none is found or an exception occurs. PutCrossFitting uses it both to detect
        /// an existing cross and to find a junction to delete.
        /// </summary>
        public FamilyInstance GetFittingInPoint(Duct duct, FamilySymbol fittingSymbol, XYZ point)
        {
            try
            {
                var f = new FilteredElementCollector(duct.Document)
                .OfClass(typeof(FamilyInstance))
                .WhereElementIsNotElementType();

                List<FamilyInstance> fittings = new List<FamilyInstance>();

                foreach (var item in f)
                {
                    if (item is FamilyInstance fi)
                    {
                        if (fi.Symbol.FamilyName.Equals(fittingSymbol.FamilyName))
                        {
                            fittings.Add(fi);
                        }
                    }
                }

                foreach (var item in fittings)
                {
                    LocationPoint locPoint = item.Location as LocationPoint;
                    // 0.01 ft is the same tolerance the other point checks in this class use, so
                    // the checks agree on which points count as the same.
                    if (point.DistanceTo(locPoint.Point) < 0.01) return item;
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString() ?? "", null);
            }

            return null;
        }
    }
}
