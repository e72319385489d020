/*
 * Turns a filled region drawn on a plan view, plus nearby mast family instances, into a
 * rolling-sphere protection zone made of topography surfaces. Region corners and masts are
 * triangulated in plan with DelaunatorSharp, and each roof triangle becomes a thin lofted solid
 * for plan-containment tests. Merged border, grid and triangle-edge points inside the mast-bearing
 * roof triangles are lifted to the highest sphere height from single masts, mast pairs or
 * three-mast spheres. A second triangulation around the region can add surfaces sloping outward to
 * level 0. The helpers read instance state written earlier in the same pass, mainly HeightOfRoof,
 * parameter and the triangle lists.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RevitAsync.ExternalEvents;

using LightningProtection.Models;
using LightningProtection.Services;
using LightningProtection.Styles;

using DelaunatorSharp;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Point = DelaunatorSharp.Point;
using Line = Autodesk.Revit.DB.Line;

namespace LightningProtection.Handlers
{
    /// <summary>
    /// Posts the Filled Region command on a floor plan, catches the new region on the next document
    /// change, then builds the protection surfaces on the following Idling event. Results are kept
    /// in the instance lists, which are never cleared between runs.
    /// </summary>
    public class handler_18_3_create_kontur_for_sfera_2 : SyncGenericExternalEventHandler<handler_18_3_parameter, string>
    {
        /// <summary>
        /// Number of masts kept in the current pass. When it is zero no triangulation, triangle
        /// list, mast pair or edge sample is built, so on a fresh instance the surface loops find
        /// nothing to turn into a surface.
        /// </summary>
        internal int Machta_количество { get; set; } = 0;
        /// <summary>
        /// Roof triangles as thin solids. Index i here matches index i in TrianglePoints, because
        /// both are appended in the same ForEachTriangle callback, and the grouping loops copy
        /// entries from both lists by that shared index.
        /// </summary>
        internal List<Solid> TriangleSolids { get; set; } = new List<Solid>();
        /// <summary>
        /// Roof triangle vertices. Z is HeightOfRoof for region corners and boundary crossings, or
        /// the mast top for a vertex that coincides with a mast; these Z values alone decide which
        /// of the four groups below a triangle joins.
        /// </summary>
        internal List<(XYZ, XYZ, XYZ)> TrianglePoints { get; set; } = new List<(XYZ, XYZ, XYZ)>();
        /// <summary>
        /// Outer triangles around the region, with every vertex at Z 0. TriangleSolidsOutside[i] is
        /// the lofted solid of TrianglePointsOutside[i], and the outer surface loop walks both
        /// lists by the same index.
        /// </summary>
        internal List<Solid> TriangleSolidsOutside { get; set; } = new List<Solid>();
        internal List<(XYZ, XYZ, XYZ)> TrianglePointsOutside { get; set; } = new List<(XYZ, XYZ, XYZ)>();

        /// <summary>
        /// Roof triangles whose three vertices all lie more than 5 mm above HeightOfRoof. The
        /// Solids and Points list of each group are filled together, so their indexes correspond
        /// just as in the full lists.
        /// </summary>
        internal List<Solid> ThreeMachtaTriangleSolids { get; set; } = new List<Solid>();
        internal List<(XYZ, XYZ, XYZ)> ThreeMachtaTrianglePoints { get; set; } = new List<(XYZ, XYZ, XYZ)>();
        /// <summary>
        /// Roof triangles with exactly two vertices above the threshold, in any vertex position.
        /// </summary>
        internal List<Solid> TwoMachtaAndBorderCornerTriangleSolids { get; set; } = new List<Solid>();
        internal List<(XYZ, XYZ, XYZ)> TwoMachtaAndBorderCornerTrianglePoints { get; set; } = new List<(XYZ, XYZ, XYZ)>();
        /// <summary>
        /// Roof triangles with exactly one vertex above the threshold, in any vertex position.
        /// </summary>
        internal List<Solid> OneMachtaAndTwoBorderCornerTriangleSolids { get; set; } = new List<Solid>();
        internal List<(XYZ, XYZ, XYZ)> OneMachtaAndTwoBorderCornerTrianglePoints { get; set; } = new List<(XYZ, XYZ, XYZ)>();
        /// <summary>
        /// Roof triangles with no vertex above the threshold. They are filled and logged, but the
        /// surface loops read only the three mast-bearing groups.
        /// </summary>
        internal List<Solid> ThreeBorderCornerTriangleSolids { get; set; } = new List<Solid>();
        internal List<(XYZ, XYZ, XYZ)> ThreeBorderCornerTrianglePoints { get; set; } = new List<(XYZ, XYZ, XYZ)>();

        /// <summary>
        /// Base height in feet for every roof vertex, sphere profile and mast-top threshold. Handle
        /// resets it from the view's level and then adds the level offset; a view without a
        /// generating level starts from the 100 mm value on a fresh instance.
        /// </summary>
        private double HeightOfRoof { get; set; } = 100.MMIntoFeet();
        /// <summary>
        /// Clone returns a new handler, so a clone starts with empty point collections and triangle
        /// lists and the default roof height rather than this instance's results.
        /// </summary>
        public override object Clone() => new handler_18_3_create_kontur_for_sfera_2();
        public override string GetName() => GetType().Name ?? "";
        /// <summary>
        /// Input of the roof triangulation: region corners, then mast positions, then boundary
        /// crossings added by RefreshDelaunator. It is readonly and no code here empties it, so a
        /// later pass on the same instance triangulates these points together with its own.
        /// </summary>
        private readonly ObservableCollection<IPoint> DSPoints = new();
        /// <summary>
        /// Input of the outer triangulation: region corners followed by the four border-offset
        /// rectangle corners. Masts and boundary crossings never enter it.
        /// </summary>
        private readonly ObservableCollection<IPoint> DSPointsOutside = new();
        private FilledRegion FRegion { get; set; }
        private handler_18_3_parameter parameter { get; set; }
        /// <summary>
        /// Current roof triangulation. Only RefreshDelaunator assigns it, once from the initial
        /// points and again when boundary crossings were added.
        /// </summary>
        public Delaunator delaunator { get; set; }
        /// <summary>
        /// Current outer triangulation, assigned only by RefreshOutsideDelaunator from
        /// DSPointsOutside.
        /// </summary>
        public Delaunator delaunator_outside { get; set; }
        /// <summary>
        /// A triangle needs three points; below that count both Refresh methods return without
        /// building a triangulation.
        /// </summary>
        private bool IsLengthOfPointsValid => DSPoints.Count > 2;
        private bool IsLengthOfPointsOutsideValid => DSPointsOutside.Count > 2;
        /// <summary>
        /// Kept so the DocumentChanged handler, which only receives the database application as
        /// sender, can subscribe to the UI Idling event; the Idling handler removes itself through
        /// the same reference.
        /// </summary>
        private UIApplication Uiapp { get; set; }
        /// <summary>
        /// Document of the last Handle call. The Idling handler works on the active document of its
        /// sender instead.
        /// </summary>
        public Document Doc { get; set; }

        /// <summary>
        /// Runs in the Revit API context from the external event. It only records the document, the
        /// parameters and the roof height, posts the Filled Region command and subscribes to
        /// DocumentChanged; the geometry is built later by the two event handlers. Exceptions are
        /// logged, not rethrown.
        /// </summary>
        protected override string Handle(UIApplication uiapp, handler_18_3_parameter handler_parameter)
        {
            AppMain.LoggerShow("-> " + GetName(), null);

            UIDocument uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            Document doc = uidoc.Document;
            Doc = doc;
            // Stored for the Idling handler, which reads the grid step, offsets, radius, height
            // and the two check flags from it after Handle has returned.
            parameter = handler_parameter;

            try
            {
                // Any non-plan active view stops here with a message; no command is posted and no
                // event is subscribed.
                if (uidoc.Document.ActiveView is ViewPlan viewPlan)
                {
                    #region HeightOfRoof

                    if (viewPlan.GenLevel is Level lvlView)
                    {
                        double z = lvlView.Elevation;
                        // Levels at or below 100 mm fall back to the 100 mm default. For example,
                        // a level at 3000 mm gives a roof at 3000 mm plus the level offset.
                        if (z > 0.0 + 100.MMIntoFeet())
                        {
                            HeightOfRoof = lvlView.Elevation;
                        }
                        else
                        {
                            // Also covers negative levels: a level at −3000 mm gives a roof height
                            // of 100 mm, not −3000 mm.
                            HeightOfRoof = 100.MMIntoFeet();
                        }
                    }
                    // Without a generating level HeightOfRoof keeps whatever value it already had
                    // before the offset is added.
                    if (viewPlan.GenLevel is null)
                    {
                        lvlView = new FilteredElementCollector(doc).OfClass(typeof(Level)).ToArray().FirstOrDefault() as Level;
                    }
                    // Applied once per call after the reset above. Example: a level at 6000 mm and
                    // an offset of 500 mm give 6500 mm, and every mast-top threshold, sphere
                    // profile and roof vertex below uses that value.
                    HeightOfRoof += parameter.LevelOffsetFeet;
                    #endregion

                    // The posted command runs only after this handler returns, so the region is
                    // drawn later. The DocumentChanged subscription below is what picks it up.
                    RevitCommandId postableCommandId = RevitCommandId.LookupPostableCommandId(PostableCommand.FilledRegion);
                    uidoc.Application.PostCommand(postableCommandId);
                    // Subscribed on the application, so a change in any open document triggers the
                    // handler; the added elements are then read through e.GetDocument().
                    uiapp.Application.DocumentChanged += Application_DocumentChanged;
                }
                else
                {
                    AppMain.ShowInformView(
                            "Перейдите на План этажа");
                }

            }
            catch (Exception ex)
            {
                // Only logged here; unlike the failure path of the Idling handler, no error is
                // shown to the user.
                AppMain.LoggerShow(ex.ToString(), null);
            }

            AppMain.LoggerShow("<- " + GetName(), null);
            return "";
        }
        /// <summary>
        /// Compares by reference: the loop variable is typed object, so == is reference equality.
        /// It matches only when the very same FamilyInstance object is in the list, which holds in
        /// the pairing loop because both loops iterate the same machti objects.
        /// </summary>
        internal static bool IsFamilyInstanceInList(FamilyInstance o1, List<FamilyInstance> list_of_objects)
        {
            foreach (object o in list_of_objects)
            {
                if (o1 == o) return true;
            }

            return false;
        }

        /// <summary>
        /// The sender is expected to be the database application; for any other sender the cast
        /// gives null and nothing is unsubscribed or captured.
        /// </summary>
        private void Application_DocumentChanged(object? sender, Autodesk.Revit.DB.Events.DocumentChangedEventArgs e)
        {
            try
            {
                Autodesk.Revit.ApplicationServices.Application? app = sender as Autodesk.Revit.ApplicationServices.Application;
                AppMain.LoggerShow("DocumentChanged", null);
                if (app is not null)
                {
                    // Unsubscribed on the first change of any kind, so the tool reacts to one
                    // change only. If that change adds no filled region, nothing further happens.
                    app.DocumentChanged -= Application_DocumentChanged;

                    // get added ElementIds
                    ICollection<ElementId> eleIdsAdded = e.GetAddedElementIds();

                    foreach (ElementId id in eleIdsAdded)
                    {
                        // Elements are resolved in the changed document, and FRegion ends up as
                        // the last filled region among the added ids.
                        if (e.GetDocument().GetElement(id) is FilledRegion freg)
                        {
                            AppMain.LoggerShow(freg.Name, null);
                            FRegion = freg;
                            // The geometry work moves to Idling because a document cannot be
                            // modified from within a DocumentChanged handler.
                            Uiapp.Idling += Uiapp_Idling;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString(), null);
            }
        }
        /// <summary>
        /// Performs the whole build: rectangle and grid from the region's box, border points, mast
        /// lookup, both triangulations, triangle grouping, surface creation and region deletion,
        /// all inside one transaction group. Any exception skips Assimilate, so disposing the group
        /// undoes its changes before the catch shows the error and deletes the region in a separate
        /// transaction.
        /// </summary>
        private void Uiapp_Idling(object? sender, IdlingEventArgs e)
        {
            // The sender is the UI application. doc is null when there is no active document, and
            // the later uses of app and doc then throw into the outer catch.
            UIApplication uIApplication = sender as UIApplication;
            UIDocument app = uIApplication?.ActiveUIDocument;
            Document? doc = app?.Document;
            try
            {
                AppMain.LoggerShow(
                    "Idling",
                    null);
                AppMain.LoggerShow(
                    sender.GetType().Name ?? "",
                    null);
                // Unsubscribed at once so the build runs a single time per region.
                Uiapp.Idling -= Uiapp_Idling;
                // Without a captured region the handler has only unsubscribed itself and returns.
                if (FRegion is not null)
                {
                    var aa = app.ActiveView;
                    var dd = app.Document.ActiveView.GenLevel;
                    if (dd is null)
                    {
                        dd = new FilteredElementCollector(doc).OfClass(typeof(Level)).ToArray().FirstOrDefault() as Level;
                    }
                    // One step, TochnostFeet, sets the grid spacing in both directions; half of it
                    // is used further down for sampling triangle edges.
                    var tochnostFeet = parameter.TochnostFeet;
                    var tochnostFeet_2 = parameter.TochnostFeet;
                    var outsideXYZ = new List<XYZ>();
                    var outsidePlusOffsetXYZ = new List<XYZ>();

                    // Clearance in feet between the region's bounding box and the rectangle that
                    // bounds the grid, the mast filter and the outer triangulation.
                    var offsetBorder = parameter.BorderOffsetFeet;
                    // An extra 50 mm ring outside the border offset. The grid rectangle therefore
                    // reaches slightly beyond the corners used for the outer triangulation.
                    var offsetVerteces = 50.MMIntoFeet();
                    // Bounding box of the region with no view given; only its plan extents and its
                    // minimum and maximum Z are used to place the rectangle corners.
                    var freg_bb = FRegion.get_BoundingBox(null);

                    // The four rectangle corners, in plan: (minX, maxY) and bbox Max form the top
                    // edge, and bbox Min and (maxX, minY) the bottom edge. The "outsidePlusOffset"
                    // set lies borderOffset + 50 mm out and the "out" set borderOffset out.
                    XYZ outsidePlusOffset_L_top
                        = new XYZ(freg_bb.Min.X, freg_bb.Max.Y, freg_bb.Max.Z)
                        + new XYZ(
                            -(offsetBorder + offsetVerteces),
                            +(offsetBorder + offsetVerteces),
                            0);

                    // Example: a box from (0, 0) to (10, 8) ft with a 1 ft border offset puts
                    // out_L_top at (−1, 9) and outsidePlusOffset_L_top at about (−1.164, 9.164),
                    // since 50 mm is about 0.164 ft.
                    XYZ out_L_top
                        = new XYZ(freg_bb.Min.X, freg_bb.Max.Y, freg_bb.Max.Z)
                        + new XYZ(
                            -offsetBorder,
                            +offsetBorder,
                            0);

                    XYZ outsidePlusOffset_R_bottom
                        = freg_bb.Max
                        + new XYZ(
                            +(offsetBorder + offsetVerteces),
                            +(offsetBorder + offsetVerteces),
                            0);

                    XYZ out_R_bottom
                        = freg_bb.Max
                        + new XYZ(
                            +offsetBorder,
                            +offsetBorder,
                            0);

                    XYZ outsidePlusOffset_R_top
                        = freg_bb.Min
                        + new XYZ(
                            -(offsetBorder + offsetVerteces),
                            -(offsetBorder + offsetVerteces),
                            0);
                    XYZ out_R_top
                        = freg_bb.Min
                        + new XYZ(
                            -offsetBorder,
                            -offsetBorder,
                            0);
                    XYZ outsidePlusOffset_L_bottom
                        = new XYZ(freg_bb.Max.X, freg_bb.Min.Y, freg_bb.Min.Z)
                        + new XYZ(
                            +(offsetBorder + offsetVerteces),
                            -(offsetBorder + offsetVerteces),
                            0);

                    XYZ out_L_bottom
                        = new XYZ(freg_bb.Max.X, freg_bb.Min.Y, freg_bb.Min.Z)
                        + new XYZ(
                            +offsetBorder,
                            -offsetBorder,
                            0);

                    // outsideXYZ holds the top-left and top-right corners of the grid rectangle,
                    // in that order, both at the box's maximum Z.
                    outsideXYZ.Add(outsidePlusOffset_L_top);
                    outsideXYZ.Add(outsidePlusOffset_R_bottom);

                    // outsidePlusOffsetXYZ holds the bottom-left and bottom-right corners, in that
                    // order, at the box's minimum Z; index 0 of each list is the left end, which
                    // the edge lines and the mast filter rely on.
                    outsidePlusOffsetXYZ.Add(outsidePlusOffset_R_top);
                    outsidePlusOffsetXYZ.Add(outsidePlusOffset_L_bottom);

                    var outsideXYZMass = outsideXYZ.ToArray();
                    var outsidePlusOffsetXYZMass = outsidePlusOffsetXYZ.ToArray();

                    var frame = new PlaneFrame(
                        outsidePlusOffsetXYZMass[0],
                        outsideXYZMass[0],
                        outsideXYZMass[1],
                        outsidePlusOffsetXYZMass[1]);

                    // Top and bottom edges of the grid rectangle, sampled at the same step.
                    var KON_K_SF_line = Line.CreateBound(
                        outsideXYZMass[0],
                        outsideXYZMass[1]);
                    var KON_K_SF_line_plus = Line.CreateBound(
                        outsidePlusOffsetXYZMass[0],
                        outsidePlusOffsetXYZMass[1]);

                    var KON_K_SF_points = CommonLibrary.GetPoints(
                        KON_K_SF_line,
                        tochnostFeet);
                    var KON_K_SF_points_plus = CommonLibrary.GetPoints(
                        KON_K_SF_line_plus,
                        tochnostFeet);

                    // Left edge from top-left down to bottom-left; the next line builds the right
                    // edge the same way, so sample i on each pairs into one horizontal grid line
                    // below.
                    var k_b_2 = Line.CreateBound(
                        outsideXYZMass[0],
                        outsidePlusOffsetXYZMass[0]);
                    var k_b_22 = Line.CreateBound(
                        outsideXYZMass[1],
                        outsidePlusOffsetXYZMass[1]);

                    var k_b_2_points = CommonLibrary.GetPoints(
                        k_b_2,
                        tochnostFeet_2);
                    var k_b_22_points = CommonLibrary.GetPoints(
                        k_b_22,
                        tochnostFeet_2);

                    // Vertical grid lines at constant X, each spanning the full rectangle height.
                    var posibleRoofPointsList = new List<Line>();

                    // Pairs top and bottom samples by index into vertical grid lines. Both edges
                    // are equally long, so both arrays are expected to have the same length.
                    for (int i = 0; i < KON_K_SF_points.Length; i++)
                    {
                        Line line = Line.CreateBound(KON_K_SF_points[i], KON_K_SF_points_plus[i]);

                        posibleRoofPointsList.Add(line);
                    }

                    // Horizontal grid lines at constant Y, each spanning the full rectangle width.
                    var posibleRoofPointsList_Y = new List<Line>();

                    // Pairs samples on the left and right edges into horizontal grid lines.
                    for (int i = 0; i < k_b_2_points.Length; i++)
                    {
                        Line line = Line.CreateBound(k_b_2_points[i], k_b_22_points[i]);

                        posibleRoofPointsList_Y.Add(line);
                    }

                    var netVertLines = new List<Line>();
                    var netHorLines = new List<Line>();

                    var borderLines = FRegion.GetBoundaries();
                    var borderCurves = new List<Curve>();
                    var clockwise = true;
                    int boundaryCounter = 0;
                    CurveLoop? clVnutr = null;
                    var pointsOnBorderLines = new List<XYZ>(); // точки на реальном контуре
                    // Grid nodes, the crossings of vertical and horizontal grid lines, which fill
                    // the rectangle's interior with evenly spaced candidate points.
                    var netHorLines_points = new List<XYZ>();
                    var outsideBorderPoints = new List<XYZ>(); // точки на реальном контуре
                    // Straight chords of the border curves at their original Z, later passed to
                    // RefreshDelaunator as the lines that split roof triangle edges.
                    var borderCurveLines = new List<Line>();
                    // Unique border edges with both ends at Z 0; the outside surfaces use them to
                    // find the nearest roof-edge point of each outer point.
                    var List_tuple_BorderPointOutside = new List<(XYZ, XYZ)>(); // линии
                    var BorderLines0 = new List<Line>(); // линии
                    // BorderLoop (Z 0) and BorderLoopHigt (Z 10 ft) receive one straight segment
                    // per border curve in loop order, so the two loops match curve for curve as
                    // the loft requires.
                    CurveLoop BorderLoop = new CurveLoop();
                    CurveLoop BorderLoopHigt = new CurveLoop();

                    // Grid nodes where each vertical line crosses the horizontal lines.
                    foreach (Line line in posibleRoofPointsList)
                    {
                        var pts = CommonLibrary.GetPointsFromCurveDividedByLines(
                            line,
                            new List<Line>(),
                            posibleRoofPointsList_Y);

                        netHorLines_points.AddRange(pts);                        
                    }

                    // Only the first boundary loop is processed because of the break at the end of
                    // this body. clVnutr is that loop itself.
                    foreach (CurveLoop loop in borderLines)
                    {
                        if (boundaryCounter == 0)
                        {
                            clVnutr = loop;
                        }

                        if (CommonLibrary.IsInsideOfCurveLoop(loop, clVnutr))
                        {
                            foreach (Curve curve in loop)
                            {
                                var pts = CommonLibrary.GetPointsFromCurveDividedByLines(
                                    curve,
                                    posibleRoofPointsList,
                                    posibleRoofPointsList_Y);
                                pointsOnBorderLines.AddRange(pts);

                                // Border lines are flattened to Z 0, and a copy is made at Z 10
                                // ft. Lofting the two gives the region prism used for the inside
                                // tests.
                                var k = Line.CreateBound(
                                    new XYZ(
                                        curve.GetEndPoint(0).X,
                                        curve.GetEndPoint(0).Y,
                                        0),
                                    new XYZ(
                                        curve.GetEndPoint(1).X,
                                        curve.GetEndPoint(1).Y,
                                        0));

                                var k2 = Line.CreateBound(
                                    new XYZ(
                                        curve.GetEndPoint(0).X,
                                        curve.GetEndPoint(0).Y,
                                        10),
                                    new XYZ(
                                        curve.GetEndPoint(1).X,
                                        curve.GetEndPoint(1).Y,
                                        10));

                                // BorderLines0 is what the sphere helpers intersect their Z 0
                                // probe rays with, so it has to stay at Z 0 like those probes.
                                BorderLines0.Add(k);
                                BorderLoop.Append(k);
                                BorderLoopHigt.Append(k2);
                            }
                        }

                        boundaryCounter++;

                        foreach (Curve curve in loop)
                        {
                            // Ends are flattened to Z 0, so corner and edge comparisons ignore the
                            // height of the sketch plane.
                            var start = new XYZ(curve.GetEndPoint(0).X, curve.GetEndPoint(0).Y, 0);
                            var end = new XYZ(curve.GetEndPoint(1).X, curve.GetEndPoint(1).Y, 0);

                            // Each curve's end is the next one's start, so keeping ends with
                            // duplicates dropped lists every corner once.
                            if (!IsPointInList(end, outsideBorderPoints))
                                outsideBorderPoints.Add(end);

                            if (!IsPointInList((start, end), List_tuple_BorderPointOutside))
                                List_tuple_BorderPointOutside.Add((start, end));

                            // Original curves in loop order; the vertex pairing below relies on
                            // that order, each curve starting where the previous one ends.
                            borderCurves.Add(curve);
                        }

                        // Holds the counterclockwise flag, used only for logging.
                        clockwise = loop.IsCounterclockwise(XYZ.BasisZ);

                        AppMain.LoggerShow(
                            "points_Углы_на_FRegion.Count: " + outsideBorderPoints.Count,
                            null);

                        AppMain.LoggerShow(
                            "curves.Count: " + borderCurves.Count,
                            null);

                        foreach (Curve borderCurve in borderCurves)
                        {
                            // One straight chord per curve, so an arc takes part in the roof
                            // triangulation's boundary test only through its end points.
                            borderCurveLines.Add(Line.CreateBound(borderCurve.GetEndPoint(0), borderCurve.GetEndPoint(1)));
                        }

                        foreach (XYZ pointOnBorderLines in pointsOnBorderLines)
                        {
                            var pointOnX = CommonLibrary
                                .GetSecondPointOnX(
                                pointOnBorderLines,
                                pointsOnBorderLines);

                            if (pointOnX is not null)
                            {
                                netHorLines.Add(Line.CreateBound(pointOnBorderLines, pointOnX));
                            }

                            var pointOnY = CommonLibrary
                                .GetSecondPointOnY(
                                pointOnBorderLines,
                                pointsOnBorderLines);

                            if (pointOnY is not null)
                            {
                                netVertLines.Add(Line.CreateBound(pointOnBorderLines, pointOnY));
                            }
                        }

                        AppMain.LoggerShow(
                            "netVertLines.Count: " + netVertLines.Count,
                            null);
                        AppMain.LoggerShow(
                            "netHorLines.Count: " + netHorLines.Count,
                            null);
                        AppMain.LoggerShow(
                            "clockwise: " + clockwise,
                            null);
                        break;
                    }                    

                    // Pairs each loop vertex with the curve arriving at it (Curve0) and the curve
                    // leaving it (Curve1). Example with four curves c0 to c3: the entries are (c3,
                    // c0), (c0, c1), (c1, c2) and (c2, c3), each at the start of its second curve.
                    var vertex2CurvesList = new List<Vertex2Curves>();

                    Vertex2Curves k0 = new Vertex2Curves();
                    // An empty boundary makes this index throw; the outer catch then shows the
                    // failure and deletes the region.
                    k0.Curve0 = borderCurves[borderCurves.Count - 1];
                    k0.Curve1 = borderCurves[0];
                    k0.Point = borderCurves[0].GetEndPoint(0);
                    vertex2CurvesList.Add(k0);
                    for (int i = 1; i < borderCurves.Count; i++)
                    {
                        Vertex2Curves k = new Vertex2Curves();
                        k.Curve0 = borderCurves[i - 1];
                        k.Curve1 = borderCurves[i];
                        k.Point = borderCurves[i].GetEndPoint(0);
                        vertex2CurvesList.Add(k);
                    }

                    var konturPoints = new List<XYZ>();

                    foreach (Vertex2Curves v2c in vertex2CurvesList)
                    {
                        konturPoints.Add(new XYZ(v2c.Point.X, v2c.Point.Y, 0));
                    }

                    // Radius and height under 500 mm fall back to 8000 mm, and the radius is never
                    // smaller than the height.
                    var R = parameter.SferaRadiusFeet;
                    var visota = parameter.SferaVisotaFeet;
                    if (R < 500.MMIntoFeet()) R = 8000.MMIntoFeet();
                    if (visota < 500.MMIntoFeet()) visota = 8000.MMIntoFeet();
                    // Example: a 5000 mm radius with a 6000 mm height gives R = 6000 mm, since R
                    // is raised to the height; a 300 mm radius first becomes 8000 mm and then
                    // stays there if the height is lower.
                    if (R < visota) R = visota;

                    // All transactions are assimilated into one undo step.
                    using (TransactionGroup transactionGroup = new TransactionGroup(doc))
                    {
                        // Started before any model change. If an exception escapes before
                        // Assimilate, disposing the group also undoes the already committed
                        // surface transaction.
                        transactionGroup.Start(TransactName.CreateZonaZaschiti);

                        // A mast is a security-device family instance whose type comment equals
                        // "Мачта молниеприемная" exactly. It is kept only when its location lies
                        // strictly inside the outer grid rectangle.
                        IList<Element>? machta
                            = new FilteredElementCollector(doc)
                            .OfCategory(BuiltInCategory.OST_SecurityDevices)?
                            .OfClass(typeof(FamilyInstance))?
                            .ToElements();

                        var machti = new List<FamilyInstance>();
                        if (machta is not null)
                        {
                            if (machta.Count > 0)
                            {
                                foreach (Element item in machta)
                                {
                                    if (item is FamilyInstance lp)
                                    {
                                        if (lp.Symbol is FamilySymbol fs)
                                        {
                                            // A missing type comment reads as an empty string,
                                            // which never matches.
                                            var val = fs.get_Parameter(
                                                BuiltInParameter.ALL_MODEL_TYPE_COMMENTS)?.AsString() ?? "";

                                            if (val.Equals("Мачта молниеприемная"))
                                            {                                                                                          
                                                // A family instance whose Location is not a
                                                // LocationPoint makes this cast throw, which ends
                                                // the whole build through the outer catch.
                                                if (((LocationPoint)lp.Location).Point is XYZ pointLocationPoint)
                                                {
                                                    // Each bound sits borderOffset + 50 mm outside the
                                                    // region's box. Example: box (0, 0) to (10, 8) ft
                                                    // and offset 1 ft: a mast at (11.1, 4) ft passes,
                                                    // since 11.1 < 11.164, while one at (11.2, 4) ft is
                                                    // ignored.
                                                    if (pointLocationPoint.X > outsideXYZMass[0].X 
                                                        && pointLocationPoint.X < outsideXYZMass[1].X 
                                                        && pointLocationPoint.Y < outsideXYZMass[0].Y 
                                                        && pointLocationPoint.Y > outsidePlusOffsetXYZMass[0].Y)
                                                    {
                                                        machti.Add(lp);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }                    

                        Machta_количество = machti.Count;

                        var list_мачты_по_две = new List<(FamilyInstance, FamilyInstance)>();
                        // Edge samples of the roof triangles and of the outer triangles. Both stay
                        // empty without masts, so only border and grid points are merged in that
                        // case.
                        var xxxxxxxxTrianglePoints = new List<XYZ>();
                        var DistanceToPointsBetweenLinesByHorisontal = new List<XYZ>();

                        // ------------- Только если есть мачты ------------
                        if (Machta_количество > 0)
                        {
                            // Corners are added in boundary order at their plan coordinates; Z is
                            // dropped because the triangulation works in 2D.
                            foreach (XYZ point in outsideBorderPoints)
                            {
                                // Corners go into both point sets and masts only into the roof
                                // set, so the outer triangulation ignores masts.
                                DSPoints.Add(new Point(point.X, point.Y));
                                DSPointsOutside.Add(new Point(point.X, point.Y));
                            }

                            foreach (FamilyInstance lp in machti)
                            {
                                if (lp.Location is LocationPoint l)
                                {
                                    // The mast's exact plan coordinates are copied, which is what
                                    // lets GetMachtaInPointOnXYPlane match triangle vertices back
                                    // to masts with its 0.0001 ft tolerance.
                                    DSPoints.Add(new Point(l.Point.X, l.Point.Y));
                                }
                                else
                                {
                                    AppMain.LoggerShow(
                                        "!! lp null",
                                        null);
                                }
                            }

                            // Built after the masts are in DSPoints; the boundary crossings it
                            // adds join the roof triangulation and never the outer one.
                            RefreshDelaunator(borderCurveLines);
                            // Rectangle corners at the border offset close the outer triangulation
                            // around the region.
                            DSPointsOutside.Add(new Point(out_R_top.X, out_R_top.Y));
                            DSPointsOutside.Add(new Point(out_L_top.X, out_L_top.Y));
                            DSPointsOutside.Add(new Point(out_L_bottom.X, out_L_bottom.Y));

                            DSPointsOutside.Add(new Point(out_R_bottom.X, out_R_bottom.Y));

                            RefreshOutsideDelaunator(borderCurveLines);

                            #region modeling in Revit

                            // Roof triangle vertices sit at roof height, except mast vertices,
                            // which are lifted to the mast top.
                            delaunator.ForEachTriangle(
                                (ITriangle triangle) =>
                                {
                                    // Vertices start at roof height; triangle.Points is read in
                                    // the triangulation's own vertex order, which fixes the Item1
                                    // to Item3 order stored for this triangle.
                                    var p1 = new XYZ(
                                        triangle.Points.ElementAt(0).X,
                                        triangle.Points.ElementAt(0).Y,
                                        HeightOfRoof);

                                    // point1 receives the mast top when a mast stands at this
                                    // vertex; point11, the roof-height copy, is not read
                                    // afterwards.
                                    FamilyInstance m1 = GetMachtaInPointOnXYPlane(
                                        p1,
                                        machti,
                                        out XYZ point11,
                                        out XYZ point1);

                                    if (m1 is not null)
                                    {
                                        // Example: a mast based at Z 6500 mm whose type gives
                                        // ADSK_Размер_Высота = 4000 mm lifts this vertex to 10500
                                        // mm.
                                        p1 = point1;
                                    }

                                    var p2 = new XYZ(
                                        triangle.Points.ElementAt(1).X,
                                        triangle.Points.ElementAt(1).Y,
                                        HeightOfRoof);

                                    FamilyInstance m2 = GetMachtaInPointOnXYPlane(
                                        p2,
                                        machti,
                                        out XYZ point22,
                                        out XYZ point2);

                                    if (m2 is not null)
                                    {
                                        p2 = point2;
                                    }

                                    var p3 = new XYZ(
                                        triangle.Points.ElementAt(2).X,
                                        triangle.Points.ElementAt(2).Y,
                                        HeightOfRoof);

                                    FamilyInstance m3 = GetMachtaInPointOnXYPlane(
                                        p3,
                                        machti,
                                        out XYZ point33,
                                        out XYZ point3);

                                    if (m3 is not null)
                                    {
                                        p3 = point3;
                                    }

                                    var loop1 = new CurveLoop();
                                    CurveLoop loop2 = new CurveLoop();

                                    // A second copy raised by 0.01 ft. Lofting the two gives a
                                    // thin solid used only for plan containment tests.
                                    XYZ p1_low = p1 + new XYZ(0, 0, 0.01);
                                    XYZ p2_low = p2 + new XYZ(0, 0, 0.01);
                                    XYZ p3_low = p3 + new XYZ(0, 0, 0.01);

                                    // Outline through the possibly lifted vertices, so a triangle
                                    // with mast tops is tilted; containment tests still work on it
                                    // because they run a vertical segment through the solid's
                                    // whole height.
                                    loop1.Append(Line.CreateBound(p1, p2));
                                    loop1.Append(Line.CreateBound(p2, p3));
                                    loop1.Append(Line.CreateBound(p3, p1));

                                    loop2.Append(Line.CreateBound(p1_low, p2_low));
                                    loop2.Append(Line.CreateBound(p2_low, p3_low));
                                    loop2.Append(Line.CreateBound(p3_low, p1_low));

                                    var sol = GeometryCreationUtilities.CreateLoftGeometry(
                                        new List<CurveLoop>() { loop1, loop2 },
                                        new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));
                                    // Appended together with the next line, keeping TriangleSolids
                                    // and TrianglePoints index-aligned for the grouping loops.
                                    TriangleSolids.Add(sol);
                                    TrianglePoints.Add((p1, p2, p3));
                                });
                            // Outer triangles are kept flat at Z 0, since only their plan shape is
                            // tested.
                            delaunator_outside.ForEachTriangle(
                                (ITriangle triangle) =>
                                {
                                    var p1 = new XYZ(
                                        triangle.Points.ElementAt(0).X,
                                        triangle.Points.ElementAt(0).Y,
                                        0);
                                    var p2 = new XYZ(
                                        triangle.Points.ElementAt(1).X,
                                        triangle.Points.ElementAt(1).Y,
                                        0);
                                    var p3 = new XYZ(
                                        triangle.Points.ElementAt(2).X,
                                        triangle.Points.ElementAt(2).Y,
                                        0);

                                    var loop1 = new CurveLoop();
                                    var loop2 = new CurveLoop();

                                    XYZ p1_low = p1 + new XYZ(0, 0, 0.01);
                                    XYZ p2_low = p2 + new XYZ(0, 0, 0.01);
                                    XYZ p3_low = p3 + new XYZ(0, 0, 0.01);

                                    loop1.Append(Line.CreateBound(p1, p2));
                                    loop1.Append(Line.CreateBound(p2, p3));
                                    loop1.Append(Line.CreateBound(p3, p1));

                                    loop2.Append(Line.CreateBound(p1_low, p2_low));
                                    loop2.Append(Line.CreateBound(p2_low, p3_low));
                                    loop2.Append(Line.CreateBound(p3_low, p1_low));

                                    var sol = GeometryCreationUtilities.CreateLoftGeometry(
                                        new List<CurveLoop>() { loop1, loop2 },
                                        new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));

                                    TriangleSolidsOutside.Add(sol);
                                    TrianglePointsOutside.Add((p1, p2, p3));
                                });
                            #endregion

                            if (Machta_количество > 0)
                            {
                                // A mast enters allcouples before its inner loop, which excludes
                                // self-pairs and records each unordered pair once. Pairs closer
                                // than 2R are kept.
                                var allcouples = new List<FamilyInstance>();

                                // Example: masts A, B and C all within 2R of each other give the
                                // pairs (A, B), (A, C) and (B, C), in that order; a mast more than
                                // 2R from every other mast takes part in no pair.
                                foreach (FamilyInstance lp in machti)
                                {
                                    allcouples.Add(lp);

                                    foreach (FamilyInstance lpOther in machti)
                                    {
                                        // Distance is measured in 3D between the base locations,
                                        // so a difference in base elevation also counts toward the
                                        // 2R limit.
                                        if ((((LocationPoint)lp.Location).Point).DistanceTo
                                            (((LocationPoint)lpOther.Location).Point) < 2.0 * R)
                                        {
                                            // Relies on the reference comparison in
                                            // IsFamilyInstanceInList; both loops iterate the same
                                            // machti objects, so identity is enough.
                                            if (!IsFamilyInstanceInList(lpOther, allcouples))
                                            {
                                                list_мачты_по_две.Add((lp, lpOther));
                                            }
                                        }
                                    }
                                }

                                foreach (var item in list_мачты_по_две)
                                {
                                    AppMain.LoggerShow(
                                        $"пара из list_мачты_по_две: {item.Item1.Id.GetValue()}, {item.Item2.Id.GetValue()}",
                                        null);
                                }
                            }

                            // Extra sample points along the triangle edges, at half the grid step.
                            xxxxxxxxTrianglePoints = GetPointsOnLinesByPoints(
                                TrianglePoints,
                                parameter.TochnostFeet / 2.0);
                            // Outer-edge samples at Z 0; like every other source they go into the
                            // merged point list used by both surface phases.
                            DistanceToPointsBetweenLinesByHorisontal = GetPointsOnLinesByPoints(
                                TrianglePointsOutside,
                                parameter.TochnostFeet / 2.0);
                        }

                        bool CheckOn1Phase = true;
                        if (CheckOn1Phase)
                        {
                            // All topography surfaces are created in this one transaction,
                            // committed only after both surface phases, so an exception in either
                            // phase discards every surface made so far.
                            using (Transaction transaction = new Transaction(
                                doc,
                                "одиночные"))
                            {
                                transaction.Start();

                                #region select points to creare toposuraces

                                // Points are merged in this order and duplicates in plan are
                                // dropped. Border points therefore win over grid and edge points,
                                // and a mast top is dropped if its plan spot is already present.
                                var battle_ground = new List<XYZ>();

                                // Each insert scans the list built so far in plan, so the work
                                // grows with the square of the point count.
                                foreach (XYZ point in pointsOnBorderLines)
                                {
                                    if (!IsPointInList(point, battle_ground))
                                    {
                                        battle_ground.Add(point);
                                    }
                                }
                                foreach (XYZ point in netHorLines_points)
                                {
                                    if (!IsPointInList(point, battle_ground))
                                    {
                                        battle_ground.Add(point);
                                    }
                                }
                                foreach (XYZ point in xxxxxxxxTrianglePoints)
                                {
                                    if (!IsPointInList(point, battle_ground))
                                    {
                                        battle_ground.Add(point);
                                    }
                                }
                                foreach (XYZ point in DistanceToPointsBetweenLinesByHorisontal)
                                {
                                    if (!IsPointInList(point, battle_ground))
                                    {
                                        battle_ground.Add(point);
                                    }
                                }
                                foreach (FamilyInstance lightningRod in machti)
                                {
                                    // Mast top at base plus ADSK_Размер_Высота, or the base itself
                                    // when the type lacks that parameter; its plan spot may
                                    // already be taken by a border or grid point.
                                    var pointTop = (((LocationPoint)
                                        lightningRod.Location).Point +
                                        XYZ.BasisZ
                                        * ((lightningRod.Symbol).LookupParameter("ADSK_Размер_Высота")
                                        ?.AsDouble() ?? 0));
                                    if (!IsPointInList(pointTop, battle_ground))
                                    {
                                        battle_ground.Add(pointTop);
                                    }
                                }

                                #endregion

                                // The two loops are closed polygons of chords at Z 0 and Z 10 ft,
                                // so the prism follows the region's corner polygon, an arc side
                                // counting as its chord.
                                var solidKontur = GeometryCreationUtilities.CreateLoftGeometry(
                                    new List<CurveLoop> { BorderLoop, BorderLoopHigt },
                                    new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));

                                #region return highest solid mast
                                for (int i = 0; i < TrianglePoints.Count; i++)
                                {
                                    bool is1 = false;

                                    // A vertex counts as a mast top when it is more than 5 mm
                                    // above the roof. A vertex exactly at that threshold satisfies
                                    // none of the four groups.
                                    if (TrianglePoints[i].Item1.Z > HeightOfRoof + 5.MMIntoFeet() &&
                                        TrianglePoints[i].Item2.Z > HeightOfRoof + 5.MMIntoFeet() &&
                                        TrianglePoints[i].Item3.Z > HeightOfRoof + 5.MMIntoFeet())
                                    {
                                        is1 = true;
                                        ThreeMachtaTrianglePoints.Add(TrianglePoints[i]);
                                        ThreeMachtaTriangleSolids.Add(TriangleSolids[i]);
                                        AppMain.LoggerShow(
                                            "в ThreeMachtaTriangleSolids добавлен солид ",
                                            null);

                                    }
                                } 
                                #endregion

                                #region return solid with 2 heighest bottom and 1 simple from 2 mast treangle
                                // Exactly two of the three vertices above the threshold, in any
                                // position. Example with a 3000 mm roof: vertex heights of 10500,
                                // 9000 and 3000 mm fall here.
                                for (int i = 0; i < TrianglePoints.Count; i++)
                                {
                                    bool is120 = false;

                                    if ((TrianglePoints[i].Item1.Z > HeightOfRoof + 5.MMIntoFeet() &&
                                        TrianglePoints[i].Item2.Z > HeightOfRoof + 5.MMIntoFeet() &&
                                        TrianglePoints[i].Item3.Z < HeightOfRoof + 5.MMIntoFeet())
                                        ||
                                        (TrianglePoints[i].Item1.Z > HeightOfRoof + 5.MMIntoFeet() &&
                                        TrianglePoints[i].Item2.Z < HeightOfRoof + 5.MMIntoFeet() &&
                                        TrianglePoints[i].Item3.Z > HeightOfRoof + 5.MMIntoFeet())
                                        ||
                                        (TrianglePoints[i].Item1.Z < HeightOfRoof + 5.MMIntoFeet() &&
                                        TrianglePoints[i].Item2.Z > HeightOfRoof + 5.MMIntoFeet() &&
                                        TrianglePoints[i].Item3.Z > HeightOfRoof + 5.MMIntoFeet()))
                                    {
                                        is120 = true;
                                        TwoMachtaAndBorderCornerTrianglePoints.Add(TrianglePoints[i]);
                                        TwoMachtaAndBorderCornerTriangleSolids.Add(TriangleSolids[i]);
                                        AppMain.LoggerShow(
                                            "в TwoMachtaAndBorderCornerTriangleSolids добавлен солид ",
                                            null);
                                    }
                                }
                                
                                #endregion

                                #region return solid typical upper parapet
                                // Exactly one vertex above the threshold, for example heights of
                                // 10500, 3000 and 3000 mm with a 3000 mm roof.
                                for (int i = 0; i < TrianglePoints.Count; i++)
                                {
                                    bool is12 = false;

                                    if ((TrianglePoints[i].Item1.Z > HeightOfRoof + 5.MMIntoFeet() &&
                                        TrianglePoints[i].Item2.Z < HeightOfRoof + 5.MMIntoFeet() &&
                                        TrianglePoints[i].Item3.Z < HeightOfRoof + 5.MMIntoFeet())
                                        ||
                                        (TrianglePoints[i].Item1.Z < HeightOfRoof + 5.MMIntoFeet() &&
                                        TrianglePoints[i].Item2.Z > HeightOfRoof + 5.MMIntoFeet() &&
                                        TrianglePoints[i].Item3.Z < HeightOfRoof + 5.MMIntoFeet())
                                        ||
                                        (TrianglePoints[i].Item1.Z < HeightOfRoof + 5.MMIntoFeet() &&
                                        TrianglePoints[i].Item2.Z < HeightOfRoof + 5.MMIntoFeet() &&
                                        TrianglePoints[i].Item3.Z > HeightOfRoof + 5.MMIntoFeet()))
                                    {
                                        is12 = true;
                                        OneMachtaAndTwoBorderCornerTrianglePoints.Add(TrianglePoints[i]);
                                        OneMachtaAndTwoBorderCornerTriangleSolids.Add(TriangleSolids[i]);
                                        AppMain.LoggerShow(
                                            "в OneMachtaAndTwoBorderCornerTriangleSolids добавлен солид ",
                                            null);
                                    }
                                }
                                
                                #endregion

                                #region return solid with parapet for parapet 
                                // No vertex above the threshold, which is the case for triangles
                                // among region corners and boundary crossings only.
                                for (int i = 0; i < TrianglePoints.Count; i++)
                                {
                                    bool is0 = false;

                                    if (TrianglePoints[i].Item1.Z < HeightOfRoof + 5.MMIntoFeet() &&
                                        TrianglePoints[i].Item2.Z < HeightOfRoof + 5.MMIntoFeet() &&
                                        TrianglePoints[i].Item3.Z < HeightOfRoof + 5.MMIntoFeet())
                                    {
                                        is0 = true;
                                        ThreeBorderCornerTrianglePoints.Add(TrianglePoints[i]);
                                        ThreeBorderCornerTriangleSolids.Add(TriangleSolids[i]);
                                        AppMain.LoggerShow(
                                            "в ThreeBorderCornerTriangleSolids добавлен солид ",
                                            null);
                                    }
                                }
                                #endregion

                                bool CheckDo_1 = true;
                                // CheckOnlyRoof from the parameters turns the roof-surface phase
                                // on; CheckOnlyOutside further down turns on the outer phase
                                // independently, so either, both or neither can run.
                                if (CheckDo_1 && parameter.CheckOnlyRoof) // check only
                                {
                                    // The progress total excludes the border-only triangles, which
                                    // get no surface here. When it is zero none of the loops run,
                                    // so the division is never reached.
                                    int count_of_eatch_treng = ThreeMachtaTrianglePoints.Count
                                        + TwoMachtaAndBorderCornerTrianglePoints.Count
                                        + OneMachtaAndTwoBorderCornerTrianglePoints.Count;
                                    // Running surface number shared by the three group loops, so
                                    // progress keeps counting across them and reaches the total
                                    // after the last one-mast triangle.
                                    var counter_ceil = 0;

                                    // Each three-mast triangle collects every merged point inside
                                    // it in plan and becomes one surface built from those points.
                                    for (int i = 0; i < ThreeMachtaTrianglePoints.Count; i++)
                                    {
                                        var sp = new List<XYZ>();

                                        var p1 = ThreeMachtaTrianglePoints[i].Item1;
                                        var p2 = ThreeMachtaTrianglePoints[i].Item2;
                                        var p3 = ThreeMachtaTrianglePoints[i].Item3;

                                        // Each kept point starts at roof height and is raised to
                                        // the highest of the single-mast heights and the sphere
                                        // through all three tops.
                                        foreach (XYZ point in battle_ground)
                                        {
                                            // Only plan containment counts here; the out height is
                                            // ignored and the point's own Z is replaced below.
                                            if (IsPointInsideSolid(
                                                ThreeMachtaTriangleSolids[i],
                                                point,
                                                out double xyz))
                                            {
                                                var z = HeightOfRoof;
                                                // In this group the triangle's own vertices are the
                                                // mast tops, unlike the two- and one-mast groups,
                                                // which try every mast in the run.
                                                var z1 = ZFromOneMachta(
                                                    point,
                                                    p1,
                                                    BorderLines0,
                                                    R,
                                                    solidKontur);
                                                if (z1 > z) z = z1;
                                                var z2 = ZFromOneMachta(
                                                    point,
                                                    p2,
                                                    BorderLines0,
                                                    R,
                                                    solidKontur);
                                                if (z2 > z) z = z2;
                                                var z3 = ZFromOneMachta(
                                                    point,
                                                    p3,
                                                    BorderLines0,
                                                    R,
                                                    solidKontur);
                                                if (z3 > z) z = z3;

                                                // When this gives null, the point keeps the best of
                                                // the roof height and the three single-mast heights.
                                                var p_center = GetCenterSphere(
                                                    ThreeMachtaTrianglePoints[i].Item1,
                                                    ThreeMachtaTrianglePoints[i].Item2,
                                                    ThreeMachtaTrianglePoints[i].Item3,
                                                    R);

                                                if (p_center is not null)
                                                {
                                                    // Distance from the origin is the guard against a
                                                    // missing result, and GetCenterSphere returns null
                                                    // rather than the origin.
                                                    if (p_center.DistanceTo(XYZ.Zero) > 1.MMIntoFeet())
                                                    {
                                                        var p_3 = GetPointOnSphere(
                                                            point,
                                                            p_center,
                                                            R);

                                                        if (p_3 is not null)
                                                        {
                                                            if (p_3.DistanceTo(XYZ.Zero) > 1.MMIntoFeet())
                                                            {
                                                                var zx = p_3.Z;
                                                                if (zx > z)
                                                                {
                                                                    z = zx;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                sp.Add(new XYZ(
                                                    point.X,
                                                    point.Y,
                                                    z));
                                            }
                                        }

                                        counter_ceil++;
                                        // Fewer than four points produce no surface, though the
                                        // progress counter still advances.
                                        if (sp.Count > 3)
                                        {
                                            var ts = TopographySurface.Create(doc, sp);
                                            // The percentage uses integer division: surface 3 of 7
                                            // shows 300 / 7 = 42.
                                            AppMain.ShowInformView
                                                ($"Построена поверхность {counter_ceil} из {count_of_eatch_treng}",
                                                counter_ceil * 100 / count_of_eatch_treng);
                                        }
                                    }

                                    // Two-mast and one-mast triangles are handled the same way:
                                    // every close mast pair and every mast are tried, not only the
                                    // masts at this triangle's vertices.
                                    for (int i = 0; i < TwoMachtaAndBorderCornerTrianglePoints.Count; i++)
                                    {
                                        var sp = new List<XYZ>();

                                        foreach (XYZ point in battle_ground)
                                        {
                                            if (IsPointInsideSolid(
                                                TwoMachtaAndBorderCornerTriangleSolids[i],
                                                point,
                                                out double xyz))
                                            {
                                                var z = HeightOfRoof;

                                                // The height is threaded through every close mast
                                                // pair and then compared with every single mast.
                                                if (list_мачты_по_две.Count > 0)
                                                {
                                                    // A pair not tied to this triangle contributes only
                                                    // where the point lies inside that pair's own plan
                                                    // triangle, as ZFromIntersect tests; elsewhere z
                                                    // passes through unchanged.
                                                    foreach (var item in list_мачты_по_две)
                                                    {
                                                        z = ZFromTwoMachta(
                                                        point,
                                                        z,
                                                        item,
                                                        BorderLines0,
                                                        R);
                                                    }
                                                }

                                                List<double> listZ = new List<double>();

                                                // ZFromOneMachta returns 0 for a mast farther than R
                                                // in plan, so distant masts cannot win the maximum
                                                // taken below.
                                                foreach (FamilyInstance lightningRod in machti)
                                                {
                                                    var pointTop = (((LocationPoint)
                                                        lightningRod.Location).Point +
                                                        XYZ.BasisZ
                                                        * ((lightningRod.Symbol).LookupParameter("ADSK_Размер_Высота")
                                                        ?.AsDouble() ?? 0));

                                                    var z1 = ZFromOneMachta(
                                                        point,
                                                        pointTop,
                                                        BorderLines0,
                                                        R,
                                                        solidKontur);

                                                    listZ.Add(z1);
                                                }

                                                // listZ is never empty here, because triangles exist
                                                // only when masts were found.
                                                if (listZ.Max() > z)
                                                {
                                                    z = listZ.Max();
                                                }

                                                sp.Add(new XYZ(
                                                    point.X,
                                                    point.Y,
                                                    z));
                                            }
                                        }

                                        counter_ceil++;
                                        if (sp.Count > 3)
                                        {
                                            var ts = TopographySurface.Create(doc, sp);
                                            AppMain.ShowInformView
                                                ($"Построена поверхность {counter_ceil} из {count_of_eatch_treng}",
                                                counter_ceil * 100 / count_of_eatch_treng);
                                        }
                                    }

                                    for (int i = 0; i < OneMachtaAndTwoBorderCornerTrianglePoints.Count; i++)
                                    {
                                        var sp = new List<XYZ>();

                                        foreach (XYZ point in battle_ground)
                                        {
                                            if (IsPointInsideSolid(
                                                OneMachtaAndTwoBorderCornerTriangleSolids[i],
                                                point,
                                                out double xyz))
                                            {
                                                var z = HeightOfRoof;
                                                
                                                if (list_мачты_по_две.Count > 0)
                                                {
                                                    foreach (var item in list_мачты_по_две)
                                                    {
                                                        z = ZFromTwoMachta(
                                                        point,
                                                        z,
                                                        item,
                                                        BorderLines0,
                                                        R);
                                                    }
                                                }

                                                List<double> listZ = new List<double>();

                                                foreach (FamilyInstance lightningRod in machti)
                                                {
                                                    var pointTop = (((LocationPoint)
                                                        lightningRod.Location).Point +
                                                        XYZ.BasisZ
                                                        * ((lightningRod.Symbol).LookupParameter("ADSK_Размер_Высота")
                                                        ?.AsDouble() ?? 0));

                                                    var z1 = ZFromOneMachta(
                                                        point,
                                                        pointTop,
                                                        BorderLines0,
                                                        R,
                                                        solidKontur);

                                                    listZ.Add(z1);
                                                }

                                                if (listZ.Max() > z)
                                                {
                                                    z = listZ.Max();
                                                }

                                                sp.Add(new XYZ(
                                                    point.X,
                                                    point.Y,
                                                    z));
                                            }
                                        }

                                        counter_ceil++;
                                        if (sp.Count > 3)
                                        {
                                            var ts = TopographySurface.Create(doc, sp);
                                            AppMain.ShowInformView
                                                ($"Построена поверхность {counter_ceil} из {count_of_eatch_treng}",
                                                counter_ceil * 100 / count_of_eatch_treng);
                                        }
                                    }
                                }

                                bool CheckDo0 = true;
                                if (CheckDo0 && parameter.CheckOnlyOutside) // check outside
                                {
                                    // Outer points carry the corner-profile height as Z, and only
                                    // one point per plan position is kept.
                                    var battle_ground_outside = new List<XYZ>();

                                    // Only points outside the region prism are kept. Each gets the
                                    // highest profile height from any region corner at roof
                                    // height, sloping down to level 0.
                                    foreach (XYZ poin0t in battle_ground)
                                    {
                                        if (!(IsPointInsideSolid(
                                            solidKontur,
                                            poin0t,
                                            out double xyz)))
                                        {
                                            // zMax starts at 0, so a point beyond the footprint
                                            // radius of every corner gets Z 0.
                                            var zMax = 0.0;
                                            foreach (XYZ itemXYZ in outsideBorderPoints)
                                            {
                                                // Each corner acts like a mast top at roof height on
                                                // a sphere resting on level 0. Example: R 8000 mm,
                                                // roof 3000 mm: the footprint radius is sqrt(8000² −
                                                // 5000²) ≈ 6245 mm, a point 2000 mm from the corner
                                                // gets about 1219 mm, and beyond 6245 mm it gets 0.
                                                var zCandidat = GetZInPointFromMachta(
                                                new XYZ(
                                                    itemXYZ.X,
                                                    itemXYZ.Y,
                                                    HeightOfRoof),
                                                poin0t,
                                                R,
                                                0.0);

                                                if (zCandidat > zMax)
                                                {
                                                    zMax = zCandidat;
                                                }
                                            }

                                            var pp1110 = new XYZ(
                                                poin0t.X,
                                                poin0t.Y,
                                                zMax);

                                            if (!IsPointInList(pp1110, battle_ground_outside))
                                                battle_ground_outside.Add(pp1110);
                                        }
                                    }

                                    // Total for the outer progress message; with no outer
                                    // triangles the loop below never runs, so its division is
                                    // never reached.
                                    var count_of_eatch_treng_outside = TrianglePointsOutside.Count;
                                    var counter_ceil_outside = 0;

                                    // Each outer triangle collects the outer points inside it in
                                    // plan and becomes one surface.
                                    for (int i = 0; i < TrianglePointsOutside.Count; i++)
                                    {
                                        var sp = new List<XYZ>();

                                        foreach (XYZ point in battle_ground_outside)
                                        {
                                            if (IsPointInsideSolid(
                                                TriangleSolidsOutside[i],
                                                point,
                                                out double xyz))
                                            {
                                                // Starts from the corner-based height already stored
                                                // in the outer point, so the edge profiles below can
                                                // only raise it.
                                                var zMax = point.Z;
                                                // Each point is also raised by the profile from the
                                                // nearest point on each border edge at roof height.
                                                // Project on a bound line returns a point on the
                                                // segment.
                                                foreach ((XYZ, XYZ) borderPoints in List_tuple_BorderPointOutside)
                                                {
                                                    var p_b_0 = new XYZ(
                                                        borderPoints.Item1.X,
                                                        borderPoints.Item1.Y,
                                                        HeightOfRoof);
                                                    var p_b_1 = new XYZ(
                                                        borderPoints.Item2.X,
                                                        borderPoints.Item2.Y,
                                                        HeightOfRoof);

                                                    XYZ p_b_2 = p_b_0;
                                                    var p_b_00 = new XYZ(
                                                        p_b_2.X,
                                                        p_b_2.Y,
                                                        0);
                                                    XYZ p_b_3 = p_b_1;
                                                    var p_b_01 = new XYZ(
                                                        p_b_3.X,
                                                        p_b_3.Y,
                                                        0);

                                                    // The edge is horizontal at roof height, so the 3D
                                                    // projection of the point onto it is the
                                                    // plan-nearest point of the segment, whatever the
                                                    // point's own Z.
                                                    var line = Line.CreateBound(
                                                        p_b_0,
                                                        p_b_1);

                                                    var cp = (p_b_00 + p_b_01) / 2;

                                                    var prj = line
                                                        .Project(point)
                                                        ?.XYZPoint;

                                                    if (prj is not null)
                                                    {
                                                        // The nearest edge point is treated like a corner,
                                                        // with the same profile: in the corner example, a
                                                        // point 2000 mm from the roof edge rises to about
                                                        // 1219 mm even when no corner is near.
                                                        var zCandidat = GetZInPointFromMachta(
                                                            prj,
                                                            point,
                                                            R,
                                                            0.0);
                                                        if (zCandidat > zMax)
                                                        {
                                                            zMax = zCandidat;
                                                        }
                                                    }
                                                }

                                                sp.Add(new XYZ(
                                                    point.X,
                                                    point.Y,
                                                    zMax));
                                            }
                                        }

                                        // Region corners inside this outer triangle are added at
                                        // roof height so the surface meets the roof edge.
                                        foreach (XYZ item_XYZ in outsideBorderPoints)
                                        {
                                            var p_01 = new XYZ(item_XYZ.X,
                                                item_XYZ.Y,
                                                HeightOfRoof);
                                            if (IsPointInsideSolid(
                                                TriangleSolidsOutside[i],
                                                item_XYZ,
                                                out double xyz))
                                            {
                                                if (!IsPointInList(p_01, sp)) sp.Add(p_01);
                                            }
                                        }

                                        counter_ceil_outside++;
                                        // The outside surfaces need only three points, one fewer
                                        // than the roof surfaces.
                                        if (sp.Count > 2)
                                        {
                                            var ts = TopographySurface.Create(doc, sp);
                                            AppMain.ShowInformView
                                                ($"Построена поверхность за контуром {counter_ceil_outside} из {count_of_eatch_treng_outside}",
                                                counter_ceil_outside * 100 / count_of_eatch_treng_outside);
                                        }
                                    }
                                } // check on outside

                                // Committed once both phases have run; no surface exists in the
                                // model before this call.
                                transaction.Commit();
                            }

                        }

                        #region delete Region

                        // The drawn region is only a helper and is deleted once the surfaces
                        // exist. The catch below deletes it again on failure.
                        using (Transaction transaction = new Transaction(doc, TransactName.RegionDelete))
                        {
                            transaction.Start();

                            try
                            {
                                // Delete returns the ids it removed, which are logged as a
                                // comma-separated list.
                                var deleted = doc.Delete(FRegion.Id);
                                if (deleted is not null)
                                    AppMain.LoggerShow(
                                        string.Join(", ", deleted),
                                        null);
                            }
                            catch (Exception ex)
                            {
                                AppMain.LoggerShow(ex.ToString(), null);
                            }

                            transaction.Commit();
                        }

                        #endregion

                        // Assimilate folds everything into a single undo entry.
                        transactionGroup.Assimilate();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for failures anywhere in the build. The transaction group was disposed
                // without Assimilate, so its changes are already undone when the region is deleted
                // here.
                AppMain.LoggerShow(ex.ToString(), null);
                AppMain.ShowError(
                    "Построение зоны защиты не удалось.\n"
                    + ex.Message);

                #region delete Region
                try
                {
                    // The outer try also catches failures to create or start this transaction,
                    // such as a null document when no document was active.
                    using (Transaction transaction = new Transaction(doc, TransactName.RegionDelete))
                    {
                        transaction.Start();

                        try
                        {
                            var deleted = doc.Delete(FRegion.Id);
                            if (deleted is not null)
                                AppMain.LoggerShow(
                                    string.Join(", ", deleted),
                                    null);
                        }
                        catch (Exception ex1)
                        {
                            AppMain.LoggerShow(ex1.ToString(), null);
                        }

                        transaction.Commit();
                    }
                }
                catch (Exception ex1)
                {
                    AppMain.LoggerShow(ex1.ToString(), null);
                }

                #endregion
            }

        }
        /// <summary>
        /// Raises z to the rolling-sphere height over point for a pair of mast tops. The result
        /// never drops below the z passed in.
        /// </summary>
        private double ZFromTwoMachta(
            XYZ point,
            double z,
            (FamilyInstance, FamilyInstance) item,
            List<Line> BorderLines0,
            double radius)
        {
            // Mast tops: base plus ADSK_Размер_Высота, or the base when that parameter is missing.
            var mp11 = ((LocationPoint)item.Item1.Location).Point +
                                                        XYZ.BasisZ
                                                        * ((item.Item1.Symbol).LookupParameter("ADSK_Размер_Высота")
                                                        ?.AsDouble() ?? 0);
            // Bases flattened to Z 0, so the probes built from them and the border lines they meet
            // share one plane.
            var mp1_0 = new XYZ(mp11.X, mp11.Y, 0);
            var mp21 = ((LocationPoint)item.Item2.Location).Point +
                                                        XYZ.BasisZ
                                                        * ((item.Item2.Symbol).LookupParameter("ADSK_Размер_Высота")
                                                        ?.AsDouble() ?? 0);
            var mp2_0 = new XYZ(mp21.X, mp21.Y, 0);
            var distanceLine = mp1_0.DistanceTo(mp2_0);
            // Masts at the same plan position give a zero-length line here, which throws and ends
            // the build through the outer catch.
            var l1l2 = Line.CreateBound(mp1_0, mp2_0);

            var direction = l1l2.Direction;

            // Horizontal unit vector to the right of the mast line: a direction of (1, 0, 0) gives
            // (0, −1, 0).
            XYZ crossDirectionAndZNormal = direction
                .CrossProduct(XYZ.BasisZ);
            // Example: roof 3000 mm, R 8000 mm and tops at 9000 mm, 8000 mm apart: a1 = (0, 9000),
            // a2 = (8000, 9000), the center is (4000, ≈15928), z0Pyzan ≈ 4928 mm, the probe length
            // dlinaStorony0 ≈ 7387 mm, and the foot lies midway between the masts.
            var a1 = new XYZ(0, mp11.Z, 0);
            var a2 = new XYZ(distanceLine, mp21.Z, 0);

            // Works in the vertical plane through both mast bases: X is the distance along the
            // mast line and Y is height. a1 = (0, top1) and a2 = (d, top2) are the two mast tops,
            // and the returned center is the upper of the two circles of radius R through them.
            var zero = CalcCircleCenter(
                    a1,
                    a2,
                    radius);

            // Height of the circle's lowest point above the roof: center height minus R minus roof
            // height. The Abs on the next line keeps the root real when this goes negative or
            // exceeds 2R.
            var z0Pyzan = zero.Y - radius - HeightOfRoof;
            // Half-width of a circle of radius R cut at height h above its lowest point, sqrt(2Rh
            // − h²). For example, R = 8000 mm and h = 2000 mm give sqrt(32e6 − 4e6) ≈ 5292 mm.
            // This limits how far the perpendicular probes reach from the mast line.
            var dlinaStorony0 = (double)Math.Sqrt(Math.Abs(2.0 * radius * z0Pyzan - z0Pyzan * z0Pyzan));

            // Foot of the circle center on the ground (Z 0), measured along the mast line from the
            // first mast.
            var pedestalMachty = mp1_0
                + (direction *
                zero.X)
                + XYZ.BasisZ *
                0;

            // Border crossings found by the long probes, one list per side of the mast line.
            var pedestalOnTriangleSideList_positive = new List<XYZ>();
            var pedestalOnTriangleSideList_negative = new List<XYZ>();

            // Probes run perpendicular to the mast line on both sides, each 500 m long, so any
            // border line across the region is reached. Only Overlap results count as hits.
            var pointOnBorderLines_positive = Line.CreateBound(
                pedestalMachty,
                pedestalMachty + crossDirectionAndZNormal
                * 500000.MMIntoFeet());
            // Short probe of length dlinaStorony0, passed to ZFromIntersect only to clamp how far
            // out the side point may lie.
            var pointOnTriangleSide_positive = Line.CreateBound(
                pedestalMachty,
                pedestalMachty + crossDirectionAndZNormal
                * dlinaStorony0);
            var pointOnBorderLines_negative = Line.CreateBound(
                pedestalMachty,
                pedestalMachty - crossDirectionAndZNormal
                * 500000.MMIntoFeet());
            var pointOnTriangleSide_negative = Line.CreateBound(
                pedestalMachty,
                pedestalMachty - crossDirectionAndZNormal
                * dlinaStorony0);

            // Every border line is tried against both long probes, and each crossing is kept for
            // the nearest-hit choice below.
            foreach (Line borderline in BorderLines0)
            {
                XYZ? borderPoint_positive = null;

                SetComparisonResult comparisonResultPositive
                    = pointOnBorderLines_positive
                    .Intersect(
                        borderline,
                        out IntersectionResultArray intersectionResultArrayPositive);
                // Only a point crossing adds a hit; lines that miss the probe add nothing.
                if (comparisonResultPositive == SetComparisonResult.Overlap)
                {
                    foreach (IntersectionResult intersection in intersectionResultArrayPositive)
                    {
                        borderPoint_positive = intersection.XYZPoint;

                        pedestalOnTriangleSideList_positive.Add(borderPoint_positive);
                    }
                }

                XYZ borderPoint_negative = null;

                SetComparisonResult comparisonResultNegative
                    = pointOnBorderLines_negative
                    .Intersect(
                        borderline,
                        out IntersectionResultArray intersectionResultArrayNegative);
                if (comparisonResultNegative == SetComparisonResult.Overlap)
                {
                    foreach (IntersectionResult intersection in intersectionResultArrayNegative)
                    {
                        borderPoint_negative = intersection.XYZPoint;

                        pedestalOnTriangleSideList_negative.Add(borderPoint_negative);
                    }
                }
            }

            // When a side hits more than one border line, the hit nearest the circle's foot is
            // used.
            if (
                pedestalOnTriangleSideList_positive.Count > 0)
            {
                var point_on_side_positive = pedestalOnTriangleSideList_positive
                    .FirstOrDefault();

                if (
                    pedestalOnTriangleSideList_positive.Count > 1)
                {
                    foreach (XYZ point_on_side
                        in pedestalOnTriangleSideList_positive)
                    {
                        if (point_on_side.DistanceTo(
                            pedestalMachty) <
                            point_on_side_positive.DistanceTo(
                                pedestalMachty))
                            point_on_side_positive = point_on_side;
                    }
                }

                // z is threaded through both sides, so the result is the highest of the incoming z
                // and the values found on each side.
                z = ZFromIntersect(
                    point,
                    z,
                    radius,
                    mp11,
                    mp21,
                    pedestalMachty,
                    pointOnTriangleSide_positive,
                    point_on_side_positive);
            }
            // The negative side mirrors the positive one and receives z already raised by it.
            if (pedestalOnTriangleSideList_negative.Count > 0)
            {
                var point_on_side_negative = pedestalOnTriangleSideList_negative
                    .FirstOrDefault();

                if (
                    pedestalOnTriangleSideList_negative.Count > 1)
                {
                    foreach (XYZ point_on_side
                        in pedestalOnTriangleSideList_negative)
                    {
                        if (point_on_side.DistanceTo(
                            pedestalMachty) <
                            point_on_side_negative.DistanceTo(
                                pedestalMachty))
                            point_on_side_negative = point_on_side;
                    }
                }

                z = ZFromIntersect(
                    point,  
                    z,
                    radius,
                    mp11,
                    mp21,
                    pedestalMachty,
                    pointOnTriangleSide_negative,
                    point_on_side_negative);
            }

            // The result is at least the incoming z; with no border crossing on either side it is
            // returned unchanged.
            return z;
        }                           
        /// <summary>
        /// Raises z only when point lies, in plan, inside the triangle of the two masts and the
        /// clamped border point. Otherwise z is returned unchanged.
        /// </summary>
        private double ZFromIntersect(
            XYZ point,
            double z,
            double radius,
            XYZ m_point_1,
            XYZ m_point_2,
            XYZ point_center_0,
            Line line_to_zero_point_positive,
            XYZ point_on_border_lines_positive)
        {
            // The foot, the side point and the probe end are all set to roof height so their
            // distances compare in one horizontal plane.
            XYZ pedestalMachty_0 = new XYZ(
                point_center_0.X,
                point_center_0.Y,
                HeightOfRoof);
            XYZ point_on_side_positive_0 = new XYZ(
                point_on_border_lines_positive.X,
                point_on_border_lines_positive.Y,
                HeightOfRoof);

            var pointOnTriangleSide_positive_1_point = new XYZ(
                line_to_zero_point_positive
                .GetEndPoint(1).X,
                line_to_zero_point_positive
                .GetEndPoint(1).Y,
                HeightOfRoof);

            // The side point is clamped: it is never further from the foot than the probe length
            // (the sphere's half-width at roof level).
            if (point_on_side_positive_0.DistanceTo(
                pedestalMachty_0) >
                pointOnTriangleSide_positive_1_point.DistanceTo(
                    pedestalMachty_0))
            {
                // Example: with a probe length of 7387 mm, a border hit 9000 mm from the foot is
                // pulled back to the probe end, 7387 mm out.
                point_on_side_positive_0 = pointOnTriangleSide_positive_1_point;
            }

            var curveLoop1 = new CurveLoop();
            var curveLoop2 = new CurveLoop();

            // Triangle of mast 1, mast 2 and the side point, lofted between Z 1 and Z 2 ft. A
            // vertical segment from 0 to 3 ft at point always crosses that height band, so the
            // intersection reduces to a plan-view containment test.
            var line1 = Line.CreateBound(
                new XYZ(
                    m_point_1.X,
                    m_point_1.Y,
                    1),
                new XYZ(
                    m_point_2.X,
                    m_point_2.Y,
                    1));
            curveLoop1.Append(line1);
            var line2 = Line.CreateBound(
                new XYZ(
                    m_point_2.X,
                    m_point_2.Y,
                    1),
                new XYZ(
                    point_on_side_positive_0.X,
                    point_on_side_positive_0.Y,
                    1));
            curveLoop1.Append(line2);
            var line3 = Line.CreateBound(
                new XYZ(
                    point_on_side_positive_0.X,
                    point_on_side_positive_0.Y,
                    1),
                new XYZ(
                    m_point_1.X,
                    m_point_1.Y,
                    1));
            curveLoop1.Append(line3);

            var line12 = Line.CreateBound(
                new XYZ(
                    m_point_1.X,
                    m_point_1.Y,
                    2),
                new XYZ(
                    m_point_2.X,
                    m_point_2.Y,
                    2));
            curveLoop2.Append(line12);
            var line22 = Line.CreateBound(
                new XYZ(
                    m_point_2.X,
                    m_point_2.Y,
                    2),
                new XYZ(
                    point_on_side_positive_0.X,
                    point_on_side_positive_0.Y,
                    2));
            curveLoop2.Append(line22);
            var line32 = Line.CreateBound(
                new XYZ(
                    point_on_side_positive_0.X,
                    point_on_side_positive_0.Y,
                    2),
                new XYZ(
                    m_point_1.X,
                    m_point_1.Y,
                    2));
            curveLoop2.Append(line32);

            var solid1 = GeometryCreationUtilities.CreateLoftGeometry(
                new List<CurveLoop>() { curveLoop1, curveLoop2 },
                new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));

            var lineIntersect = Line.CreateBound(
                new XYZ(point.X, point.Y, 0),
                new XYZ(point.X, point.Y, 3));

            // Solid intersection
            var intersectionResult = solid1
                .IntersectWithCurve(
                lineIntersect,
                new SolidCurveIntersectionOptions());
            if (intersectionResult is not null)
            {
                if (intersectionResult.SegmentCount > 0)
                {
                    // Sphere of radius R through both mast tops and the side point at roof height.
                    // Its lower surface above point gives the candidate height.
                    var c1 = GetCenterSphere(
                        m_point_1,
                        m_point_2,
                        point_on_side_positive_0,
                        radius);

                    // Null when the circumradius of the two tops and the side point is not below
                    // R; z then passes through unchanged.
                    if (c1 is not null)
                    {
                        if (c1.DistanceTo(XYZ.Zero) > 1.MMIntoFeet())
                        {
                            // Lower sphere surface above the point; a point R or more from the
                            // center in plan comes back at Z 0, which cannot raise z.
                            var p31 = GetPointOnSphere(
                                point,
                                c1,
                                radius);

                            if (p31 is not null)
                            {
                                if (p31.DistanceTo(XYZ.Zero) > 1.MMIntoFeet())
                                {
                                    var zx1 = p31.Z;
                                    if (zx1 > z)
                                    {
                                        z = zx1;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return z;
        }
        /// <summary>
        /// Height of the protection surface over point from one mast top, bounded by the roof
        /// region solid. Returns 0 when the mast gives nothing, including when no border line
        /// passes the checks.
        /// </summary>
        private double ZFromOneMachta(
            XYZ point,
            XYZ m_point,
            List<Line> BorderLines0,
            double radius,
            Solid SolidKontur)
        {
            // Mast base flattened to Z 0; the probe ray starts here so it meets BorderLines0 in
            // the same plane.
            XYZ location = new XYZ(m_point.X, m_point.Y, 0);
            var zd = Math.Sqrt(Math.Pow(radius, 2) - Math.Pow(m_point.Z - (radius + HeightOfRoof), 2));

            // Points further than R from the mast in plan get 0, which callers treat as "no
            // contribution" because they keep a maximum starting at roof height.
            if (location.DistanceTo(
                point) >
                radius)
                return 0;

            // Height of the mast top above the roof; the footprint formula below gives a real
            // value only for 0 ≤ dtoz ≤ 2R.
            var dtoz = m_point.Z - HeightOfRoof;
            // Radius of the sphere's footprint at roof level when the mast top is dtoz above the
            // roof, sqrt(2·dtoz·R − dtoz²). For example, R = 8000 mm and dtoz = 3000 mm give ≈
            // 6245 mm.
            var dlinaStorony = (double)Math.Sqrt(2.0 * dtoz * radius - dtoz * dtoz);

            var pedestalOnBorderLinePoints = new List<XYZ>();

            foreach (Line borderline in BorderLines0)
            {
                XYZ pedestal = null;

                // Within 20 mm of the mast in plan the direction from mast to point is undefined.
                // Every border line is skipped, so the method returns 0.
                if (
                    location.DistanceTo(
                        new XYZ(point.X, point.Y, 0)) <
                        20.MMIntoFeet()
                        )
                {
                    continue;
                }

                // Unit direction from the mast toward the point in plan; the probe ray follows it,
                // so the point always lies on the ray.
                var lineDirection = Line.CreateBound(
                    location,
                    new XYZ(point.X, point.Y, 0))
                    .Direction;

                // Ray from the mast through point, 500 m long, tested against each border line in
                // list order. The first border line whose hit passes the checks below decides the
                // result.
                var borderLine = Line.CreateBound(
                    location,
                    location + (lineDirection *
                    500000.MMIntoFeet()));

                SetComparisonResult comparisonResult
                    = borderLine
                    .Intersect(
                        borderline,
                        out IntersectionResultArray intersectionResultArray);
                if (comparisonResult == SetComparisonResult.Overlap)
                {
                    foreach (IntersectionResult intersection in intersectionResultArray)
                    {
                        pedestal = intersection.XYZPoint;
                        pedestalOnBorderLinePoints.Add(pedestal);

                        // Segment from the mast base to the border hit, both at Z 0, sampled along
                        // its length next.
                        var c1 = Line.CreateBound(
                            location,
                            pedestal);

                        // Samples from 10 % to 90 % of the mast-to-hit segment. All must lie
                        // inside the region prism, so a segment that leaves a concave region is
                        // not used.
                        var c11 = c1.Evaluate(0.1, true);
                        var c12 = c1.Evaluate(0.15, true);
                        var c13 = c1.Evaluate(0.2, true);
                        var c14 = c1.Evaluate(0.25, true);
                        var c15 = c1.Evaluate(0.3, true);
                        var c16 = c1.Evaluate(0.35, true);
                        var c17 = c1.Evaluate(0.4, true);
                        var c18 = c1.Evaluate(0.45, true);
                        var c19 = c1.Evaluate(0.5, true);
                        var c191 = c1.Evaluate(0.55, true);
                        var c192 = c1.Evaluate(0.6, true);
                        var c193 = c1.Evaluate(0.65, true);
                        var c194 = c1.Evaluate(0.7, true);
                        var c195 = c1.Evaluate(0.75, true);
                        var c196 = c1.Evaluate(0.8, true);
                        var c197 = c1.Evaluate(0.85, true);
                        var c198 = c1.Evaluate(0.9, true);

                        if (
                            IsPointInsideSolid(
                                SolidKontur, c11, out double zz) &&
                            IsPointInsideSolid(
                                SolidKontur, c12, out double zz1) &&
                            IsPointInsideSolid(
                                SolidKontur, c13, out double zz2) &&
                            IsPointInsideSolid(
                                SolidKontur, c14, out double zz3) &&
                            IsPointInsideSolid(
                                SolidKontur, c15, out double zz4) &&
                            IsPointInsideSolid(
                                SolidKontur, c16, out double zz5) &&
                            IsPointInsideSolid(
                                SolidKontur, c17, out double zz7) &&
                            IsPointInsideSolid(
                                SolidKontur, c18, out double zz16) &&
                            IsPointInsideSolid(
                                SolidKontur, c19, out double zz17) &&
                            IsPointInsideSolid(
                                SolidKontur, c191, out double zz8) &&
                            IsPointInsideSolid(
                                SolidKontur, c192, out double zz9) &&
                            IsPointInsideSolid(
                                SolidKontur, c193, out double zz10) &&
                            IsPointInsideSolid(
                                SolidKontur, c194, out double zz25) &&
                            IsPointInsideSolid(
                                SolidKontur, c195, out double zz22) &&
                            IsPointInsideSolid(
                                SolidKontur, c196, out double zz11) &&
                            IsPointInsideSolid(
                                SolidKontur, c197, out double zz12) &&
                            IsPointInsideSolid(
                                SolidKontur, c198, out double zz13))
                        {
                            // Coordinates in the vertical plane along the ray: X is plan distance
                            // from the mast and Y is height, so a0 is the mast top.
                            var a0 = new XYZ(0, m_point.Z, 0);
                            var dtoCut = location.DistanceTo(pedestal);
                            // The hit distance is capped at the footprint radius, so the circle
                            // never passes the roof further out than the sphere could reach.
                            if (dtoCut > dlinaStorony)
                            {
                                dtoCut = dlinaStorony;
                            }

                            // Plane point at the cut distance at roof height. Together with the
                            // mast top at (0, top) it fixes a circle of radius R whose center lies
                            // dlinaStorony-wise out along the ray.
                            var b0 = new XYZ(
                                dtoCut,
                                HeightOfRoof,
                                0);
                            // Example: R 8000 mm, roof 3000 mm, top 6000 mm and a hit 10000 mm
                            // away: dtoCut is clamped to ≈6245 mm, and the upper center through
                            // (0, 6000) and (6245, 3000) is ≈(6245, 11000), R above the roof at
                            // the footprint edge.
                            var zero = CalcCircleCenter(
                                a0,
                                b0,
                                radius);
                            var pedestalMachty = location +
                                (lineDirection *
                                zero.X)
                                + XYZ.BasisZ
                                * 0;
                            // Sphere center in model space: zero.X along the ray from the mast, at
                            // height zero.Y. In the example, a point 2000 mm from the mast is 4245
                            // mm from the center in plan and gets 11000 − sqrt(8000² − 4245²) ≈
                            // 4219 mm.
                            var pedestalMachty_1 = location +
                                (lineDirection *
                                zero.X)
                                + XYZ.BasisZ
                                * zero.Y;

                            XYZ? topPointOnSphere = null;
                            // Inside the footprint the height is read off the lower sphere
                            // surface. Outside it the roof height is used.
                            if (new XYZ(
                                point.X,
                                point.Y,
                                0).DistanceTo(
                                new XYZ(
                                    m_point.X,
                                    m_point.Y,
                                    0)) <
                                dlinaStorony)
                            {
                                topPointOnSphere = GetPointOnSphere(
                                    point,
                                    pedestalMachty_1,
                                    radius);
                            }
                            else
                            {
                                topPointOnSphere = new XYZ(
                                    point.X,
                                    point.Y,
                                    HeightOfRoof);
                            }

                            if (topPointOnSphere is not null)
                            {
                                if (topPointOnSphere.DistanceTo(XYZ.Zero) > 1.MMIntoFeet())
                                {
                                    return topPointOnSphere.Z;
                                }
                            }
                        }
                    }

                }
            }

            return 0;
        }                 
        /// <summary>
        /// Center of a circle of radius r through a and b in the XY plane. Of the two mirror
        /// solutions the one with the larger Y is returned, which in the height-as-Y planes used
        /// here is the upper one. When a and b are more than 2r apart, delta is NaN.
        /// </summary>
        private XYZ? CalcCircleCenter(XYZ a, XYZ b, double r)
        {
            // Midpoint of the chord; both candidate centers lie on the chord's perpendicular
            // bisector through it.
            var pd = (a + b) / 2;
            var dirN = (a - b).Normalize();
            // dirN turned a quarter turn in the XY plane, giving the bisector direction.
            var ddirN = new XYZ(dirN.Y, -dirN.X, 0);
            var dtoppd = a.DistanceTo(b) / 2;
            // Example: a = (0, 9000), b = (8000, 9000) and r = 8000: half-chord 4000, delta ≈
            // 6928, candidates (4000, ≈15928) and (4000, ≈2072); the first is returned.
            var delta = (double)Math.Sqrt(r * r - dtoppd * dtoppd);
            var c1 = pd + ddirN * delta;
            var c2 = pd - ddirN * delta;

            if (c1.Y > c2.Y)
                return c1;

            return c2;
        }                                                                     
        /// <summary>
        /// Same profile as the four-argument overload, but the sphere center is given. Heights are
        /// read off the circle at plan distance from the mast relative to the center's plan
        /// distance.
        /// </summary>
        private double GetZInPointFromMachta(XYZ machta_verh, XYZ point, double R, XYZ center, double t)
        {
            var pp1 = new XYZ(machta_verh.X, machta_verh.Y, 0);
            var pp2 = new XYZ(point.X, point.Y, 0);
            var pModel = new XYZ(center.X, center.Y, 0);
            var distObjModel = pp1.DistanceTo(pp2);
            var distR_pModel = pp1.DistanceTo(pModel);
            var zModel = center.Z;
            var zMachta = machta_verh.Z;

            // Example: top (0, 0, 6000), center (6245, 0, 11000) and R 8000: a point 2000 mm from
            // the mast gives 11000 − sqrt(8000² − 4245²) ≈ 4219 mm, and past 6245 mm the method
            // returns t.
            if (distObjModel > -0.00001 && distObjModel < distR_pModel)
                return zModel - Math.Sqrt(Math.Pow(R, 2) - Math.Pow(distObjModel - distR_pModel, 2));
            else if (distObjModel > distR_pModel)
                return t;
            else
                return zMachta;
        }
        /// <summary>
        /// Profile of a sphere of radius R resting on level t and touching the mast top. rAndZmodel
        /// is the plan distance from the mast at which its center sits, and the formula gives the
        /// sphere's lower surface between mast and that center. For example, R = 8000 mm, t = 0 and
        /// top = 8000 mm give rAndZmodel = 8000 mm. At distance 0 the height is 8000 (the top), and
        /// at 8000 mm it is 0. Beyond that t is returned, and exactly at the boundary the top
        /// height is returned.
        /// </summary>
        private double GetZInPointFromMachta(XYZ machta_verh, XYZ point, double R, double t)
        {
            var pp1 = new XYZ(machta_verh.X, machta_verh.Y, 0);
            var pp2 = new XYZ(point.X, point.Y, 0);
            var distObjModel = pp1.DistanceTo(pp2);
            var zMachta = machta_verh.Z;
            var zModel = R + t;
            var rAndZmodel = (double)Math.Sqrt(Math.Pow(R, 2) - Math.Pow(zMachta - zModel, 2));

            // Plan distances are never negative, so the lower bound admits every distance short of
            // rAndZmodel.
            if (distObjModel > -0.00001 && distObjModel < rAndZmodel)
                return zModel - Math.Sqrt(Math.Pow(R, 2) - Math.Pow(distObjModel - rAndZmodel, 2));
            else if (distObjModel > rAndZmodel)
                return t;
            else
                return zMachta;
        }          
        /// <summary>
        /// Coefficients of z² − 2Rz + c = 0 with a fixed at 1, the equation of a sphere of radius R
        /// centered at height R, where c is the squared plan distance from its center.
        /// </summary>
        private double A_sfera { get => 1.0; }
        private double B_sfera(double R) { return -2.0 * R; }
        private double C_sfera(XYZ point, double xCenter, double yCenter)
        {
            var c = 0.0;
            c = ((point.X - xCenter) * (point.X - xCenter) +
                (point.Y - yCenter) * (point.Y - yCenter));

            return c;
        }
        /// <summary>
        /// Discriminant b² − 4ac of the quadratic above. It is 4(R² − c), positive only while the
        /// point is within R of the center in plan.
        /// </summary>
        private double D_sfera(XYZ point, double xCenter, double yCenter, double R)
        {
            var d = 0.0;

            var a = A_sfera;
            var b = B_sfera(R);
            var c = C_sfera(point, xCenter, yCenter);

            d = b * b - 4.0 * a * c;

            return d;
        }
        /// <summary>
        /// For spheres of radius R centered at (x, y, R) over each of the two points, solves z² −
        /// 2Rz + c = 0, i.e. z = R ± sqrt(R² − c). Roots outside (0.00001, R) are discarded and the
        /// smallest one left is returned, or 0 when none remain.
        /// </summary>
        private double Z_sfera(XYZ point, XYZ pointSfera1, XYZ pointSfera2, double R)
        {
            var z1 = 0.0;
            var z2 = 0.0;

            var z3 = 0.0;
            var z4 = 0.0;

            var a = A_sfera;
            var b = B_sfera(R);

            var d1 = D_sfera(point, pointSfera1.X, pointSfera1.Y, R);
            var d2 = D_sfera(point, pointSfera2.X, pointSfera2.Y, R);

            if (d1 > 0.0 && a != 0.0)
            {
                z1 = (-b + Math.Sqrt(d1)) / (2 * a);
                z2 = (-b - Math.Sqrt(d1)) / (2 * a);
            }

            if (d2 > 0.0 && a != 0.0)
            {
                z3 = (-b + Math.Sqrt(d2)) / (2 * a);
                z4 = (-b - Math.Sqrt(d2)) / (2 * a);
            }

            var z = 0.0;

            var list = new List<double>();

            // Example: R 8000 mm and a point 6000 mm from a center in plan: the roots are ≈13292
            // and ≈2708 mm, and only 2708 is below R and kept. Roots left at 0 when a discriminant
            // is not positive fail the lower bound.
            if (z1 > 0.00001 && z1 < R) list.Add(z1);
            if (z2 > 0.00001 && z2 < R) list.Add(z2);
            if (z3 > 0.00001 && z3 < R) list.Add(z3);
            if (z4 > 0.00001 && z4 < R) list.Add(z4);

            if (list.Count > 0)
            {
                return list.Min();
            }
            else return z;
        }
        /// <summary>
        /// Casts a ray straight up from xyz against this surface only, through the given 3D view.
        /// It returns 0 when the view is null, nothing is hit or the call throws.
        /// </summary>
        private double GetZOnToposurface(XYZ xyz, TopographySurface ts, View3D view3d)
        {
            if (view3d is null)
            {
                AppMain.LoggerShow("view3d is null", null);
                return 0;
            }

            try
            {
                var origin = xyz;
                // The ray points straight up; rayEnd only fixes that direction.
                var rayEnd = new XYZ(xyz.X, xyz.Y, xyz.Z + 100.0);
                var direction = (rayEnd - origin).Normalize();
                // Restricting the intersector to ts.Id makes it report hits on this one surface
                // only.
                var refIntersector = new ReferenceIntersector(
                                        ts.Id,
                                        FindReferenceTarget.All,
                                        view3d);
                var referenceWithContexts = refIntersector.Find(origin, direction);

                XYZ globalPoint = null;
                // With no hit the first element is null and the next call throws, which the catch
                // turns into 0.
                var firstOrNull = referenceWithContexts.FirstOrDefault();
                var reference = firstOrNull.GetReference();
                globalPoint = reference.GlobalPoint;
                if (globalPoint is not null)
                {
                    return globalPoint.Z;
                }
                return 0;
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString(), null);
                return 0;
            }
        }
        /// <summary>
        /// A vertical segment from −1 ft to above the solid's top (at least 100 ft) through point's
        /// plan position. Inside means the segment crosses the solid, so only plan position matters
        /// for the thin solids built here.
        /// z receives the highest crossing end point.
        /// </summary>
        private bool IsPointInsideSolid(Solid s, XYZ point, out double z)
        {
            z = 0;

            // GetBoundingBox gives a box in the solid's own frame; its transform maps Max to model
            // space before the top is read.
            var solidBox = s.GetBoundingBox();
            // Example: a solid reaching 34 ft gives a segment top of 100 ft, and one reaching 150
            // ft gives 151 ft.
            var topZ = Math.Max(100, solidBox.Transform.OfPoint(solidBox.Max).Z + 1);

            var lineIntersect = Line.CreateBound(
                new XYZ(point.X, point.Y, -1),
                new XYZ(point.X, point.Y, topZ));

            // Solid intersection
            var intersectionResult = s
                .IntersectWithCurve(
                lineIntersect,
                new SolidCurveIntersectionOptions());

            if (intersectionResult is not null)
            {
                if (intersectionResult.SegmentCount > 0)
                {
                    // Crossings entirely below Z 0 leave z at 0, since the running maximum starts
                    // there.
                    var zMax1 = 0.0;
                    for (int iCID = 0; iCID < intersectionResult.SegmentCount; iCID++)
                    {
                        var oneCurve = intersectionResult.GetCurveSegment(iCID);

                        for (int i = 0; i < 2; i++)
                        {
                            if (oneCurve.GetEndPoint(i).Z > zMax1)
                            {
                                zMax1 = oneCurve.GetEndPoint(i).Z;
                            }
                        }

                        z = zMax1;
                    }
                    return true;
                }
                return false;
            }
            return false;
        }              
        /// <summary>
        /// Returns on the first roof triangle that contains the point in plan, with z taken from
        /// that triangle's crossing.
        /// </summary>
        private bool IsPointInsidePerimeter(XYZ point, out double z)
        {
            z = 0;
            foreach (Solid solid in TriangleSolids)
            {
                var inPerimeter = IsPointInsideSolid(solid, point, out double z1);
                if (inPerimeter)
                {
                    z = z1;
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Same first-match search, limited to the three-mast triangles.
        /// </summary>
        private bool IsPointInsideThreeMachtaSolid(XYZ point, out double z)
        {
            z = 0;
            foreach (Solid solid in ThreeMachtaTriangleSolids)
            {
                var inPerimeter = IsPointInsideSolid(solid, point, out double z1);
                if (inPerimeter)
                {
                    z = z1;
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Same first-match search, limited to the two-mast triangles.
        /// </summary>
        private bool IsPointInsideTwoMachtaAndBorderCornerSolid(XYZ point, out double z)
        {
            z = 0;
            foreach (Solid solid in TwoMachtaAndBorderCornerTriangleSolids)
            {
                var inPerimeter = IsPointInsideSolid(solid, point, out double z1);
                if (inPerimeter)
                {
                    z = z1;
                    return true;
                }
            }

            return false;
        }                 
        /// <summary>
        /// A match in plan within 0.001 ft counts as a duplicate whatever the Z values, so the full
        /// 3D distance test never adds anything on its own.
        /// </summary>
        private bool IsPointInList(XYZ _p, List<XYZ> _points)
        {
            // 0.001 ft is about 0.3 mm.
            foreach (XYZ _p1 in _points)
            {
                if (_p1.DistanceTo(_p) < 0.001 ||
                        new XYZ(_p1.X, _p1.Y, 0).DistanceTo(
                        new XYZ(_p.X, _p.Y, 0)) < 0.001)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Segments match in either direction within 0.001 ft at each end.
        /// </summary>
        private bool IsPointInList((XYZ, XYZ) p, List<(XYZ, XYZ)> points)
        {
            foreach ((XYZ, XYZ) p1 in points)
            {
                if (p1.Item1.DistanceTo(p.Item1) < 0.001 &&
                    p1.Item2.DistanceTo(p.Item2) < 0.001)
                    return true;
                else if (p1.Item1.DistanceTo(p.Item2) < 0.001 &&
                    p1.Item2.DistanceTo(p.Item1) < 0.001)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Lines match in either direction within 10 mm at each end.
        /// </summary>
        private bool IsLineInList(Line l, List<Line> list)
        {
            // Lets an edge shared by two triangles be sampled once, whichever direction each
            // triangle lists it.
            foreach (Line l1 in list)
            {
                if (l1.GetEndPoint(0).DistanceTo(l.GetEndPoint(0)) < 10.MMIntoFeet() &&
                    l1.GetEndPoint(1).DistanceTo(l.GetEndPoint(1)) < 10.MMIntoFeet())
                {
                    return true;
                }
                else
                if (l1.GetEndPoint(0).DistanceTo(l.GetEndPoint(1)) < 10.MMIntoFeet() &&
                    l1.GetEndPoint(1).DistanceTo(l.GetEndPoint(0)) < 10.MMIntoFeet())
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Returns a new list: entries already in list are copied without a duplicate check, and
        /// only array items are filtered against what is there by then.
        /// </summary>
        private List<XYZ> AddArrayToList(List<XYZ> list, XYZ[] xyzArray)
        {
            var interPointList = new List<XYZ>();
            interPointList.AddRange(list);
            foreach (XYZ xyz in xyzArray)
            {
                if (!IsPointInList(xyz, interPointList))
                {
                    interPointList.Add(xyz);
                }
            }
            return interPointList;
        }

        /// <summary>
        /// Has no body.
        /// </summary>
        private void Deleted()
        { }
        /// <summary>
        /// Center of the sphere of radius R through three points. The circumcircle gives center c,
        /// and the sphere center sits h = sqrt(R² − r²) up its upward-facing normal. For example, R
        /// = 8000 mm and a circumradius of 6000 mm give h ≈ 5292 mm. Returns null when the
        /// circumradius is not below R or the three points do not form an arc.
        /// </summary>
        private XYZ? GetCenterSphere(XYZ p1, XYZ p2, XYZ p3, double R)
        {
            XYZ? result = null;
            try
            {
                if (Arc.Create(p1, p2, p3) is Arc arc)
                {
                    // Center of the circle through the three points, in their own plane; with tops
                    // at different heights that plane tilts, and so does the normal used below.
                    XYZ c = arc.Center;
                    double r = arc.Radius;

                    double distance_p1_c = p1.DistanceTo(c);

                    if (distance_p1_c < R)
                    {
                        double h = Math.Sqrt(R * R - distance_p1_c * distance_p1_c);

                        XYZ normal = arc.Normal;
                        // The normal is turned upward, so the sphere center is placed above the
                        // circle's plane rather than below it.
                        if (normal.Z < 0)
                        {
                            normal = normal.Negate();
                        }

                        XYZ startPoint = c;
                        XYZ endPoint = c + R * normal;

                        Line normalLine = Line.CreateBound(startPoint, endPoint);
                        // The line has length R, so parameter h/R lands at distance h along the
                        // normal.
                        return normalLine.Evaluate(h / R, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Collinear or coincident points make Arc.Create throw; the error is logged and
                // null returned.
                AppMain.LoggerShow(ex.ToString(), null);
            }


            return result;
        }
        /// <summary>
        /// Lower intersection of the vertical through point with the sphere. When point is R or
        /// more from the center in plan, or there is no real root, the result is (x, y, 0). Callers
        /// keep a running maximum from roof height, so that fallback never raises anything.
        /// </summary>
        private XYZ? GetPointOnSphere(XYZ point, XYZ center, double R)
        {
            XYZ result = new XYZ(point.X, point.Y, 0);
            try
            {
                var xy2 = new XYZ(point.X, point.Y, 0);
                var c2 = new XYZ(center.X, center.Y, 0);

                if (xy2.DistanceTo(c2) < R)
                {
                    double r = R;
                    double a = 1.0;
                    double b = -2.0 * center.Z;
                    // Expansion of (X − cx)² + (Y − cy)² + (z − cz)² = R² as a quadratic in z with
                    // a = 1.
                    double c = center.X * center.X +
                                center.Y * center.Y +
                                center.Z * center.Z +
                                point.X * point.X +
                                point.Y * point.Y -
                                r * r -
                                2.0 * center.X * point.X -
                                2.0 * center.Y * point.Y;
                    double d = b * b - 4.0 * a * c;

                    if (d >= 0.0)
                    {
                        var z1 = (-b + Math.Sqrt(d)) / (2 * a);
                        var z2 = (-b - Math.Sqrt(d)) / (2 * a);

                        // The smaller root is the lower surface. Example: center (0, 0, 11000), R
                        // 8000 and a point 4245 mm from it in plan: roots ≈ 4219 and ≈ 17781 mm,
                        // so Z ≈ 4219 mm.
                        return (new XYZ(point.X, point.Y, Math.Min(z1, z2)));
                    }
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString(), null);
            }

            return result;
        }
        /// <summary>
        /// Returns the list entry matching point in plan within 0.0001 ft, raised to roof height,
        /// or null. vertex is set in both cases.
        /// </summary>
        private XYZ GetPointInFictionMachtaOnKontur(
            XYZ point,
            List<XYZ> list,
            out XYZ vertex)
        {
            var point0 = new XYZ(point.X, point.Y, 0);
            foreach (XYZ xyz in list)
            {
                var xyz0 = new XYZ(xyz.X, xyz.Y, 0);
                // Matching ignores Z on both sides, and the first entry within tolerance wins.
                if (xyz0.DistanceTo(point0) < 0.0001)
                {
                    vertex = new XYZ(xyz.X, xyz.Y, HeightOfRoof);
                    return new XYZ(xyz.X, xyz.Y, HeightOfRoof);
                }
            }
            vertex = new XYZ(point.X, point.Y, 0);
            return null;
        }
        /// <summary>
        /// Finds the mast whose location matches point in plan within 0.0001 ft. vertex is the mast
        /// top (base Z plus ADSK_Размер_Высота) and locPoint is the same spot at roof height. With
        /// no match it returns null, with vertex at Z 0 and locPoint null.
        /// </summary>
        private FamilyInstance GetMachtaInPointOnXYPlane(
            XYZ point,
            IList<FamilyInstance> list,
            out XYZ locPoint,
            out XYZ vertex)
        {
            var z = 0.0;
            var z0 = 0.0;

            foreach (FamilyInstance fi in list)
            {
                if (fi.Location is LocationPoint lp)
                {
                    // X and Y are matched separately within 0.0001 ft, and the first mast in list
                    // order that matches is returned.
                    if (Math.Abs(lp.Point.X - point.X) < 0.0001 &&
                        Math.Abs(lp.Point.Y - point.Y) < 0.0001)
                    {
                        z = lp.Point.Z + (fi.Symbol.LookupParameter("ADSK_Размер_Высота")?.AsDouble() ?? 0);
                        z0 = lp.Point.Z;
                        if (lp.Point.Z < 0.1)
                        {
                            z0 = 0.1;
                        }

                        vertex = new XYZ(lp.Point.X, lp.Point.Y, z);
                        locPoint = new XYZ(lp.Point.X, lp.Point.Y, HeightOfRoof);
                        return fi;
                    }
                }
            }
            vertex = new XYZ(point.X, point.Y, 0);
            locPoint = null;
            return null;
        }

        /// <summary>
        /// Tries to place two points at height R from the two mast tops and, if point falls inside
        /// the quadrilateral they form in plan, returns the sphere height there from Z_sfera.
        /// Otherwise, or when the computation throws, Z is 0.
        /// </summary>
        private XYZ GetPointFromTwoMachtas(XYZ point, (FamilyInstance, FamilyInstance) item, double R, double visota)
        {
            double z = 0;

            var m_point_1 = (
                        (LocationPoint)item
                        .Item1.Location)
                        .Point;
            var m_symbol_1 = item
                        .Item1
                        .Symbol;
            var m_height_1 = m_symbol_1
                .LookupParameter("ADSK_Размер_Высота")?
                .AsDouble() ?? 0;
            var m_point_2 = (
                (LocationPoint)item
                .Item2
                .Location)
                .Point;
            var m_symbol_2 = item
                .Item2
                .Symbol;
            var m_height_2 = m_symbol_2
                .LookupParameter("ADSK_Размер_Высота")?
                .AsDouble() ?? 0;
            var point1_Machty_Top = new XYZ(
                m_point_1.X,
                m_point_1.Y,
                m_point_1.Z + m_height_1);
            var point2_Machty_Top = new XYZ(
                m_point_2.X,
                m_point_2.Y,
                m_point_2.Z + m_height_2);

            double x1 = -19942.MMIntoFeet();
            double x2 = 9312.MMIntoFeet();
            double y1 = -7265.MMIntoFeet();
            double y2 = 7362.MMIntoFeet();
            double z12 = 0.0;

            try
            {
                var z1_0Pyzan = visota;

                // y = i1·x + xCton is the plan line on which a center at height R + z1_0Pyzan lies
                // equally far from both tops. Tops with equal Y divide by zero here, giving
                // infinite or NaN values rather than an exception.
                var xCton = (
                    point1_Machty_Top.X * point1_Machty_Top.X +
                    point1_Machty_Top.Y * point1_Machty_Top.Y -
                    point2_Machty_Top.X * point2_Machty_Top.X -
                    point2_Machty_Top.Y * point2_Machty_Top.Y +
                    point1_Machty_Top.Z * point1_Machty_Top.Z -
                    point2_Machty_Top.Z * point2_Machty_Top.Z -
                    2 * (R + z1_0Pyzan) * (point1_Machty_Top.Z - point2_Machty_Top.Z)) /
                    (2.0 * (point1_Machty_Top.Y - point2_Machty_Top.Y));

                var i1 = -(point1_Machty_Top.X - point2_Machty_Top.X) / (point1_Machty_Top.Y - point2_Machty_Top.Y);
                var i2 = 1.0 + i1 * i1;
                var i3 = 2.0 * i1 * xCton - 2.0 * point1_Machty_Top.X - 2.0 * i1 * point1_Machty_Top.Y;
                var i4 = point1_Machty_Top.X * point1_Machty_Top.X +
                    point1_Machty_Top.Y * point1_Machty_Top.Y -
                    2.0 * xCton * point1_Machty_Top.Y +
                    xCton * xCton +
                    point1_Machty_Top.Z * point1_Machty_Top.Z -
                    2.0 * point1_Machty_Top.Z * R;
                // Roots of i2·x² + i3·x + i4 = 0: the two points on that line whose center, taken
                // at height R, is exactly R from the first top. A negative discriminant gives NaN
                // coordinates.
                var d1Zan = i3 * i3 - 4 * i2 * i4;
                x1 = (-i3 + Math.Sqrt(d1Zan)) / (2 * i2);
                x2 = (-i3 - Math.Sqrt(d1Zan)) / (2 * i2);

                y1 = i1 * x1 + xCton;
                y2 = i1 * x2 + xCton;

                // Both points are placed at Z = R; with the two tops they outline the
                // quadrilateral lofted between Z 1 and Z 2 ft for a plan containment test.
                var point1_on_Sphere = new XYZ(x1, y1, R);
                var point2_on_Sphere = new XYZ(x2, y2, R);

                var curveLoop1 = new CurveLoop();
                var curveLoop2 = new CurveLoop();

                var line1 = Line.CreateBound(
                    new XYZ(
                        point1_Machty_Top.X,
                        point1_Machty_Top.Y,
                        1),
                    new XYZ(
                        point1_on_Sphere.X,
                        point1_on_Sphere.Y,
                        1));
                curveLoop1.Append(line1);
                var line2 = Line.CreateBound(
                    new XYZ(
                        point1_on_Sphere.X,
                        point1_on_Sphere.Y,
                        1),
                    new XYZ(
                        point2_Machty_Top.X,
                        point2_Machty_Top.Y,
                        1));
                curveLoop1.Append(line2);
                var line3 = Line.CreateBound(
                    new XYZ(
                        point2_Machty_Top.X,
                        point2_Machty_Top.Y,
                        1),
                    new XYZ(
                        point2_on_Sphere.X,
                        point2_on_Sphere.Y,
                        1));
                curveLoop1.Append(line3);
                var line4 = Line.CreateBound(
                    new XYZ(
                        point2_on_Sphere.X,
                        point2_on_Sphere.Y,
                        1),
                    new XYZ(
                        point1_Machty_Top.X,
                        point1_Machty_Top.Y,
                        1));
                curveLoop1.Append(line4);

                var line12 = Line.CreateBound(
                    new XYZ(
                        point1_Machty_Top.X,
                        point1_Machty_Top.Y,
                        2),
                    new XYZ(
                        point1_on_Sphere.X,
                        point1_on_Sphere.Y,
                        2));
                curveLoop2.Append(line12);
                var line22 = Line.CreateBound(
                    new XYZ(
                        point1_on_Sphere.X,
                        point1_on_Sphere.Y,
                        2),
                    new XYZ(
                        point2_Machty_Top.X,
                        point2_Machty_Top.Y,
                        2));
                curveLoop2.Append(line22);
                var line32 = Line.CreateBound(
                    new XYZ(
                        point2_Machty_Top.X,
                        point2_Machty_Top.Y,
                        2),
                    new XYZ(
                        point2_on_Sphere.X,
                        point2_on_Sphere.Y,
                        2));
                curveLoop2.Append(line32);
                var line42 = Line.CreateBound(
                    new XYZ(
                        point2_on_Sphere.X,
                        point2_on_Sphere.Y,
                        2),
                    new XYZ(
                        point1_Machty_Top.X,
                        point1_Machty_Top.Y,
                        2));
                curveLoop2.Append(line42);

                var psp = GeometryCreationUtilities.CreateLoftGeometry(
                    new List<CurveLoop>() { curveLoop1, curveLoop2 },
                    new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));

                var lineIntersect = Line.CreateBound(
                    new XYZ(point.X, point.Y, 0),
                    new XYZ(point.X, point.Y, 3));

                // Solid intersect
                var intersectionResult = psp
                    .IntersectWithCurve(
                    lineIntersect,
                    new SolidCurveIntersectionOptions());

                if (intersectionResult is not null)
                {
                    if (intersectionResult.SegmentCount > 0)
                    {
                        // Inside the quadrilateral the height comes from spheres of radius R
                        // centered above the two points, the lower of the kept roots winning.
                        z12 = Z_sfera(
                            point,
                            point1_on_Sphere,
                            point2_on_Sphere,
                            R);
                    }
                    else
                    {
                        z12 = 0;
                    }
                }
                else
                {
                    z12 = 0;
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString(), null);
            }

            if (z12 > z)
            {
                z = z12;
            }

            return new XYZ(point.X, point.Y, z);
        }
        /// <summary>
        /// Same construction as the overload taking a pair of masts, with the two corners used
        /// directly as tops and zero added height.
        /// </summary>
        private XYZ GetPointFromTwoMachtas((XYZ, XYZ) corners, XYZ point, double R)
        {
            double z = 0;

            XYZ point1_Machty_Top = corners.Item1;
            XYZ point2_Machty_Top = corners.Item2;

            double x1 = -19942.MMIntoFeet();
            double x2 = 9312.MMIntoFeet();
            double y1 = -7265.MMIntoFeet();
            double y2 = 7362.MMIntoFeet();
            double z12 = 0.0;

            try
            {
                // With z1_0Pyzan at zero, the equal-distance line and the quadratic both use
                // center height R, that is spheres resting on level 0 and passing through both
                // corners.
                var z1_0Pyzan = 0.MMIntoFeet();

                var xCton = (
                    point1_Machty_Top.X * point1_Machty_Top.X +
                    point1_Machty_Top.Y * point1_Machty_Top.Y -
                    point2_Machty_Top.X * point2_Machty_Top.X -
                    point2_Machty_Top.Y * point2_Machty_Top.Y +
                    point1_Machty_Top.Z * point1_Machty_Top.Z -
                    point2_Machty_Top.Z * point2_Machty_Top.Z -
                    2 * (R + z1_0Pyzan) * (point1_Machty_Top.Z - point2_Machty_Top.Z)) /
                    (2.0 * (point1_Machty_Top.Y - point2_Machty_Top.Y));

                var i1 = -(point1_Machty_Top.X - point2_Machty_Top.X) / (point1_Machty_Top.Y - point2_Machty_Top.Y);
                var i2 = 1.0 + i1 * i1;
                var i3 = 2.0 * i1 * xCton - 2.0 * point1_Machty_Top.X - 2.0 * i1 * point1_Machty_Top.Y;
                var i4 = point1_Machty_Top.X * point1_Machty_Top.X +
                    point1_Machty_Top.Y * point1_Machty_Top.Y -
                    2.0 * xCton * point1_Machty_Top.Y +
                    xCton * xCton +
                    point1_Machty_Top.Z * point1_Machty_Top.Z -
                    2.0 * point1_Machty_Top.Z * R;
                var d1Zan = i3 * i3 - 4 * i2 * i4;
                x1 = (-i3 + Math.Sqrt(d1Zan)) / (2 * i2);
                x2 = (-i3 - Math.Sqrt(d1Zan)) / (2 * i2);

                y1 = i1 * x1 + xCton;
                y2 = i1 * x2 + xCton;

                var point1_on_Sphere = new XYZ(x1, y1, R);
                var point2_on_Sphere = new XYZ(x2, y2, R);

                var curveLoop1 = new CurveLoop();
                var curveLoop2 = new CurveLoop();

                var line1 = Line.CreateBound(
                    new XYZ(
                        point1_Machty_Top.X,
                        point1_Machty_Top.Y,
                        1),
                    new XYZ(
                        point1_on_Sphere.X,
                        point1_on_Sphere.Y,
                        1));
                curveLoop1.Append(line1);
                var line2 = Line.CreateBound(
                    new XYZ(
                        point1_on_Sphere.X,
                        point1_on_Sphere.Y,
                        1),
                    new XYZ(
                        point2_Machty_Top.X,
                        point2_Machty_Top.Y,
                        1));
                curveLoop1.Append(line2);
                var line3 = Line.CreateBound(
                    new XYZ(
                        point2_Machty_Top.X,
                        point2_Machty_Top.Y,
                        1),
                    new XYZ(
                        point2_on_Sphere.X,
                        point2_on_Sphere.Y,
                        1));
                curveLoop1.Append(line3);
                var line4 = Line.CreateBound(
                    new XYZ(
                        point2_on_Sphere.X,
                        point2_on_Sphere.Y,
                        1),
                    new XYZ(
                        point1_Machty_Top.X,
                        point1_Machty_Top.Y,
                        1));
                curveLoop1.Append(line4);

                var line12 = Line.CreateBound(
                    new XYZ(
                        point1_Machty_Top.X,
                        point1_Machty_Top.Y,
                        2),
                    new XYZ(
                        point1_on_Sphere.X,
                        point1_on_Sphere.Y,
                        2));
                curveLoop2.Append(line12);
                var line22 = Line.CreateBound(
                    new XYZ(
                        point1_on_Sphere.X,
                        point1_on_Sphere.Y,
                        2),
                    new XYZ(
                        point2_Machty_Top.X,
                        point2_Machty_Top.Y,
                        2));
                curveLoop2.Append(line22);
                var line32 = Line.CreateBound(
                    new XYZ(
                        point2_Machty_Top.X,
                        point2_Machty_Top.Y,
                        2),
                    new XYZ(
                        point2_on_Sphere.X,
                        point2_on_Sphere.Y,
                        2));
                curveLoop2.Append(line32);
                var line42 = Line.CreateBound(
                    new XYZ(
                        point2_on_Sphere.X,
                        point2_on_Sphere.Y,
                        2),
                    new XYZ(
                        point1_Machty_Top.X,
                        point1_Machty_Top.Y,
                        2));
                curveLoop2.Append(line42);

                var psp = GeometryCreationUtilities.CreateLoftGeometry(
                    new List<CurveLoop>() { curveLoop1, curveLoop2 },
                    new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));

                var lineIntersect = Line.CreateBound(
                    new XYZ(point.X, point.Y, 0),
                    new XYZ(point.X, point.Y, 3));

                // Solid intersection
                var intersectionResult = psp
                    .IntersectWithCurve(
                    lineIntersect,
                    new SolidCurveIntersectionOptions());

                if (intersectionResult is not null)
                {
                    if (intersectionResult.SegmentCount > 0)
                    {
                        z12 = Z_sfera(
                            point,
                            point1_on_Sphere,
                            point2_on_Sphere,
                            R);
                    }
                    else
                    {
                        z12 = 0;
                    }
                }
                else
                {
                    z12 = 0;
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString(), null);
            }

            if (z12 > z)
            {
                z = z12;
            }

            return new XYZ(point.X, point.Y, z);
        }
        /// <summary>
        /// Collects each distinct triangle edge once and places points every step from its start.
        /// The start itself is excluded, and the end is included only when the length is a multiple
        /// of step. For example, length 1.0 ft with step 0.3 ft gives points at 0.3, 0.6 and 0.9
        /// ft.
        /// </summary>
        private List<XYZ> GetPointsOnLinesByPoints(List<(XYZ, XYZ, XYZ)> points3, double step)
        {
            var lines = new List<Line>();
            foreach ((XYZ, XYZ, XYZ) point3 in points3)
            {
                Line l1 = Line.CreateBound(point3.Item1, point3.Item2);
                Line l2 = Line.CreateBound(point3.Item2, point3.Item3);
                Line l3 = Line.CreateBound(point3.Item3, point3.Item1);

                if (!IsLineInList(l1, lines))
                {
                    lines.Add(l1);
                }
                if (!IsLineInList(l2, lines))
                {
                    lines.Add(l2);
                }
                if (!IsLineInList(l3, lines))
                {
                    lines.Add(l3);
                }
            }

            var points = new List<XYZ>();
            foreach (Line l in lines)
            {
                // A zero step makes this division infinite, and Convert.ToInt32 then throws
                // OverflowException.
                int count = Convert.ToInt32(
                    Math.Truncate(
                        l.Length / step));
                if (count > 0)
                {
                    for (int i = 1; i < count + 1; i++)
                    {
                        // Normalized parameter i·step / length, so point i lies i·step from the
                        // edge start.
                        XYZ xyzInt = l.Evaluate(
                                i * step / l.Length,
                                true);
                        if (!IsPointInList(xyzInt, points))
                        {
                            points.Add(xyzInt);
                        }
                    }
                }
            }

            return points;

        }
        /// <summary>
        /// Samples one segment every step from p1, p1 excluded, as GetPointsOnLinesByPoints does
        /// per edge. Example: a 2 ft segment with a 0.5 ft step gives points at 0.5, 1.0, 1.5 and
        /// 2.0 ft.
        /// </summary>
        private List<XYZ> GetPointsOnLine(XYZ p1, XYZ p2, double step)
        {
            var l = Line.CreateBound(p1, p2);
            var points = new List<XYZ>();

            int count = Convert.ToInt32(
                Math.Truncate(
                    l.Length / step));
            if (count > 0)
            {
                for (int i = 1; i < count + 1; i++)
                {
                    XYZ xyzInt = l.Evaluate(
                            i * step / l.Length,
                            true);
                    if (!IsPointInList(xyzInt, points))
                    {
                        points.Add(xyzInt);
                    }
                }
            }

            return points;

        }
        /// <summary>
        /// For each step position along the plan line it adds four points across it, at ±step/2 and
        /// ±step, with duplicates in plan dropped.
        /// </summary>
        private List<XYZ> GetOffsetPointsOnLine(XYZ p1, XYZ p2, double step)
        {
            var l = Line.CreateBound(
                new XYZ(p1.X, p1.Y, 0),
                new XYZ(p2.X, p2.Y, 0));
            var normal = l.Evaluate(0.5, true);
            var direction = l.Direction.Normalize();
            var verticalUnitVector = new XYZ(0, 0, 1);
            // Horizontal perpendicular to the right of p1 to p2. Example: a 3 ft line with a 1 ft
            // step has samples at 1, 2 and 3 ft, each with four offsets, so up to twelve points.
            var directionPerpendic = direction.CrossProduct(verticalUnitVector);

            var points = new List<XYZ>();

            int count = Convert.ToInt32(
                Math.Truncate(
                    l.Length / step));
            if (count > 0)
            {
                for (int i = 1; i < count + 1; i++)
                {
                    XYZ xyzInt = l.Evaluate(
                            i * step / l.Length,
                            true);

                    var s1 = xyzInt + directionPerpendic
                        .Multiply(step / 2);
                    var s1fered2 = xyzInt + directionPerpendic
                        .Multiply(step);
                    var s2 = xyzInt + directionPerpendic
                        .Multiply(-step / 2);
                    var s2fered2 = xyzInt + directionPerpendic
                        .Multiply(-step);

                    if (!IsPointInList(s1, points))
                    {
                        points.Add(s1);
                    }
                    if (!IsPointInList(s1fered2, points))
                    {
                        points.Add(s1fered2);
                    }
                    if (!IsPointInList(s2, points))
                    {
                        points.Add(s2);
                    }
                    if (!IsPointInList(s2fered2, points))
                    {
                        points.Add(s2fered2);
                    }
                }
            }

            return points;
        }

        /// <summary>
        /// Triangulates the roof points, then adds every crossing of a triangle edge with a
        /// boundary line as a new point. Crossings within 10 mm in X and Y of an existing point are
        /// skipped. One retriangulation follows, and the edges it creates are not checked again.
        /// </summary>
        private void RefreshDelaunator(List<Line> linesOnBoundary)
        {
            // Skipped with fewer than three points, or when the count equals the existing
            // triangulation's, so repeat calls with unchanged points do not rebuild.
            if (!IsLengthOfPointsValid || DSPoints.Count() == delaunator?.Points.Count())
                return;

            delaunator = new Delaunator(DSPoints.ToArray());
            bool doAgain = false;

            var z = 0.0;
            // Test edges are placed at the Z of the first boundary line, because the intersection
            // needs both curves in one plane.
            if (linesOnBoundary is not null)
                z = linesOnBoundary.FirstOrDefault().GetEndPoint(0).Z;

            // Each triangle edge is tested against every boundary chord, and the crossings found
            // split the edges in the rebuild below.
            delaunator.ForEachTriangleEdge(
                edge =>
                {
                    // Edge end points are read Q first, then P; the order has no effect on the
                    // crossing test.
                    var line = Line.CreateBound(
                        new XYZ(edge.Q.X, edge.Q.Y, z),
                        new XYZ(edge.P.X, edge.P.Y, z));

                    foreach (Line line_0 in linesOnBoundary)
                    {
                        var comparisonResult = line_0.Intersect(line, out IntersectionResultArray ira);
                        if (comparisonResult == SetComparisonResult.Overlap)
                        {
                            if (ira.Size > 0)
                            {
                                foreach (IntersectionResult intersection in ira)
                                {
                                    var p = new Point(
                                        intersection.XYZPoint.X,
                                        intersection.XYZPoint.Y);
                                    var isInList = true;
                                    foreach (Point p0 in DSPoints)
                                    {
                                        // Example: a crossing within 5 mm of an existing point in
                                        // both X and Y is skipped, while one 15 mm away in X is
                                        // added. Points added earlier in this same pass also
                                        // count.
                                        if (Math.Abs(p0.X - p.X) < 10.MMIntoFeet()
                                            && Math.Abs(p0.Y - p.Y) < 10.MMIntoFeet())
                                        {
                                            isInList = false;
                                            break;
                                        }
                                    }
                                    if (isInList)
                                    {
                                        // DSPoints grows while edges are walked, but the
                                        // triangulation being walked was built from an array copy,
                                        // so its edges stay as they were.
                                        DSPoints.Add(p);
                                        AppMain.LoggerShow(
                                        "в DSPoints добавлена точка " + intersection.XYZPoint.Print(),
                                        null);
                                        doAgain = true;
                                    }
                                }
                            }
                        }
                    }
                });

            if (doAgain)
                delaunator = new Delaunator(DSPoints.ToArray());

        }
        /// <summary>
        /// Outer triangulation over the region corners and the four rectangle corners, with the
        /// same fewer-than-three and unchanged-count guards. No boundary splitting is done here.
        /// </summary>
        private void RefreshOutsideDelaunator(List<Line> linesOnBoundary)
        {
            if (!IsLengthOfPointsOutsideValid || DSPointsOutside.Count() == delaunator_outside?.Points.Count())
                return;

            // Built from an array copy, so later additions to DSPointsOutside take effect only
            // through another call.
            delaunator_outside = new Delaunator(DSPointsOutside.ToArray());

        }
    }
}
