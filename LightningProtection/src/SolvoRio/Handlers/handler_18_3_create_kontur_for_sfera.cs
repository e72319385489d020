/*
 * Lets the user sketch a closed outline on a floor plan and turns it into a protection zone made
 * of vertex and edge family instances. Handle checks that a plan view is active, starts Revit's
 * region-boundary sketch command and subscribes to DocumentChanged. When the sketch produces a
 * FilledRegion, that handler stores it and subscribes to Idling. The Idling handler unsubscribes,
 * reads the outline, places the families, deletes the region and adds single markers under
 * security devices inside the outline. The three handlers pass their data through the FRegion,
 * Uiapp and handler_18_3_parameter properties, so they must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using SolvoRio.Models;
using RevitAsync.ExternalEvents;

namespace SolvoRio.Handlers
{
    /// <summary>
    /// External-event handler. Its result is a string, and Handle always returns an empty one. The
    /// real work happens later, inside the event handlers it subscribes.
    /// </summary>
    public class handler_18_3_create_kontur_for_sfera : SyncGenericExternalEventHandler<handler_18_3_parameter, string>
    {
        #region external event

        /// <summary>
        /// Returns a fresh handler. Nothing set on this instance, such as the stored region or
        /// parameters, is carried over.
        /// </summary>
        public override object Clone()
        {
            return new handler_18_3_create_kontur_for_sfera();
        }

        /// <summary>
        /// Appends the base Id so that log lines from different handler instances can be told
        /// apart.
        /// </summary>
        public override string GetName()
        {
            return $"handler_18_3_create_kontur_for_sfera-{base.Id}";
        }

        /// <summary>
        /// Set by Application_DocumentChanged to the last FilledRegion added by the sketch, then
        /// read by Uiapp_Idling. If it is still null when Idling fires, nothing is placed.
        /// </summary>
        private FilledRegion FRegion { get; set; }
        /// <summary>
        /// Copy of the parameter passed to Handle. It is kept so that Uiapp_Idling, which gets no
        /// parameter of its own, can read the radius, height and family symbols.
        /// </summary>
        private handler_18_3_parameter handler_18_3_parameter { get; set; }

        /// <summary>
        /// UIApplication Wrapper
        /// </summary>
        private UIApplication Uiapp { get; set; }

        /// <summary>
        /// Set in Handle. The event handlers take their document from their own sender instead of
        /// this property.
        /// </summary>
        public Document Doc { get; set; }

        /// <summary>
        /// Runs in a valid API context, but does no modelling itself. It only sets up the event
        /// chain that reacts to the user's sketch. Every exception is logged, and the empty result
        /// is still returned.
        /// </summary>
        protected override string Handle(UIApplication uiapp, handler_18_3_parameter parameter)
        {
            AppMain.LoggerShow(GetName());

            UIDocument uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            Document doc = uidoc.Document;
            Doc = doc;
            handler_18_3_parameter = parameter;

            try
            {

                // Only plan views continue. Any other view shows a message (asking the user to
                // switch to a floor plan) and nothing is subscribed.
                if (uidoc.Document.ActiveView is ViewPlan plan)
                {
                    if (plan.GenLevel == null)
                    {
                        Element lvl = new FilteredElementCollector(doc)
                            .OfClass(typeof(Level))
                            .ToArray().FirstOrDefault();
                    }

                    // PostCommand only queues the sketch command. It runs after Handle returns, so
                    // the region it creates is caught by the DocumentChanged subscription set up
                    // on the next line.
                    RevitCommandId postableCommandId = RevitCommandId.LookupPostableCommandId(PostableCommand.RegionBoundaryLines);
                    uidoc.Application.PostCommand(postableCommandId);
                    // The subscription is added on every successful Handle call and removed in
                    // Application_DocumentChanged. Calling Handle twice before any document change
                    // would attach the handler twice.
                    uiapp.Application.DocumentChanged += Application_DocumentChanged;
                }
                else
                {
                    AppMain.ShowInformView($"Перейдите на План этажа");
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
            return "";
        }

        /// <summary>
        /// Fires on the first document change after Handle, whatever caused it. It unsubscribes at
        /// once, so only that one change is examined for new FilledRegion elements.
        /// </summary>
        private void Application_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            try
            {
                Autodesk.Revit.ApplicationServices.Application app = sender as Autodesk.Revit.ApplicationServices.Application;
                AppMain.LoggerShow($"DocumentChanged");

                if (app != null)
                {
                    // Removed before the added elements are inspected, so a change that adds no
                    // region still ends the wait. The user would then have to run the command
                    // again.
                    app.DocumentChanged -= Application_DocumentChanged;

                    // Each added FilledRegion overwrites FRegion and adds another Idling
                    // subscription. If several are added in one change, the last one found is the
                    // region that gets processed.
                    var docIds = e.GetAddedElementIds();
                    foreach (ElementId item in docIds)
                    {
                        if (e.GetDocument().GetElement(item) is FilledRegion row)
                        {
                            AppMain.LoggerShow($"{row.Name}");
                            FRegion = row;

                            // The model cannot be changed from inside DocumentChanged. The work is
                            // therefore deferred to Idling, where transactions can be started.
                            Uiapp.Idling += Uiapp_Idling;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
        }

        /// <summary>
        /// Does the placement work. It unsubscribes on the first Idling call, before checking
        /// FRegion, so it runs at most once per subscription. The whole body is wrapped in a try
        /// block that only logs.
        /// </summary>
        private void Uiapp_Idling(object sender, IdlingEventArgs e)
        {
            try
            {
                if (sender is UIApplication uiapp)
                {
                    AppMain.LoggerShow($"Idling");
                    AppMain.LoggerShow(sender.GetType().Name ?? "");

                    Uiapp.Idling -= Uiapp_Idling;

                    // Reached when Idling fires without a stored region. The handler is already
                    // detached, so it will not try again.
                    if (FRegion == null)
                    {
                        return;
                    }

                    UIDocument uidoc = uiapp.ActiveUIDocument;
                    Document doc = uidoc.Document;
                    View view = uidoc.ActiveView;

                    if (uidoc.Document.ActiveView.GenLevel == null)
                    {
                        Element lvl = new FilteredElementCollector(doc)
                            .OfClass(typeof(Level))
                            .ToArray().FirstOrDefault();
                    }

                    // Only the first boundary loop is used. The break at the end of the loop skips
                    // any further loops, such as holes in the region.
                    var curveLoops = FRegion.GetBoundaries();

                    List<Curve> listCurve = new List<Curve>();

                    bool clockwise = true;
                    foreach (CurveLoop item in curveLoops)
                    {
                        foreach (Curve cOne in item)
                        {
                            listCurve.Add(cOne);
                        }
                        // The variable receives IsCounterclockwise viewed along +Z, so true means
                        // the first loop runs counterclockwise in plan. It stays true if the
                        // region has no loops at all. This flag chooses the rotation formulas used
                        // later.
                        clockwise = item.IsCounterclockwise(XYZ.BasisZ);
                        AppMain.LoggerShow($"clockwise: {clockwise}");
                        break;
                    }

                    // Every edge must be a Line. The casts below, the rotation angles and the edge
                    // lengths all depend on straight segments.
                    if (listCurve.Any(c => !(c is Line)))
                    {
                        AppMain.ShowInformView($"Контур должен состоять только из прямых линий");
                        return;
                    }

                    // Builds a throwaway solid by lofting the outline to a copy raised 0.1 ft. It
                    // is passed only to GetAngleBtwLines as context for measuring corner angles.
                    // The "as Line" casts assume every boundary curve is straight; outlines with
                    // other curves are rejected above.
                    List<Vertex2Curves> listCurveRet = new List<Vertex2Curves>();
                    CurveLoop curveLoopBottom = new CurveLoop();
                    CurveLoop curveLoopTop = new CurveLoop();
                    foreach (Curve curve in listCurve)
                    {
                        Line line = curve as Line;
                        Line lineRigiht = Line.CreateBound(new XYZ(line.GetEndPoint(0).X, line.GetEndPoint(0).Y, line.GetEndPoint(0).Z + 0.1), new XYZ(line.GetEndPoint(1).X, line.GetEndPoint(1).Y, line.GetEndPoint(1).Z + 0.1));

                        curveLoopBottom.Append(line);
                        curveLoopTop.Append(lineRigiht);
                    }
                    Solid res = GeometryCreationUtilities.CreateLoftGeometry(new List<CurveLoop>() { curveLoopBottom, curveLoopTop }, new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));

                    // Builds one entry per corner. Each entry pairs the incoming edge (Curve0)
                    // with the outgoing edge (Curve1), and the corner point is the start of the
                    // outgoing edge. The first corner wraps around to use the last edge as its
                    // incoming edge. For a loop of edges e0, e1, e2 the corners are (e2, e0), (e0,
                    // e1) and (e1, e2), giving as many corners as edges.
                    Vertex2Curves vertex2Curves0 = new Vertex2Curves();
                    vertex2Curves0.Curve0 = listCurve[listCurve.Count - 1];
                    vertex2Curves0.Curve1 = listCurve[0];
                    vertex2Curves0.Point = listCurve[0].GetEndPoint(0);
                    listCurveRet.Add(vertex2Curves0);
                    for (int i = 1; i < listCurve.Count; i++)
                    {
                        Vertex2Curves vertex2Curves = new Vertex2Curves();
                        vertex2Curves.Curve0 = listCurve[i-1];
                        vertex2Curves.Curve1 = listCurve[i];
                        vertex2Curves.Point = listCurve[i].GetEndPoint(0);
                        listCurveRet.Add(vertex2Curves);
                    }

                    try
                    {
                        // Both values are in feet. They come from the text setters on the
                        // parameter class, or stay 0 if those setters were never called.
                        var sferaRaius = handler_18_3_parameter.SferaRadiusFeet;
                        var visota = handler_18_3_parameter.SferaVisotaFeet;

                        // A radius or height under 500 mm is replaced by 8000 mm. This includes
                        // the 0 left when no text was set. For example, an input of 0.3 (metres,
                        // read as 300 mm) becomes 8000 mm.
                        if (sferaRaius < 500.0.MMIntoFeet())
                        {
                            sferaRaius = 8000.0.MMIntoFeet();
                        }
                        if (visota < 500.0.MMIntoFeet())
                        {
                            visota = 8000.0.MMIntoFeet();
                        }
                        // The radius is raised to at least the height. With a height of 10 m and a
                        // radius of 8 m, both become 10 m.
                        if (sferaRaius < visota)
                        {
                            sferaRaius = visota;
                        }

                        // Groups the placement, the region deletion and the per-device
                        // transactions. Assimilate at the end merges them into one undo step.
                        using (TransactionGroup tg = new TransactionGroup(doc))
                        {
                            tg.Start(TransactName.CreateZonaZaschiti);

                            using (Transaction ts = new Transaction(doc, TransactName.CreateZonaZaschiti))
                            {
                                ts.Start();
                                // An exception here stops the corner loop, but it is only logged.
                                // The transaction is still committed, so the instances placed
                                // before the failure remain.
                                try
                                {
                                    foreach (Vertex2Curves vertex2 in listCurveRet)
                                    {
                                        // A symbol must be active before NewFamilyInstance can use
                                        // it. The same symbol is checked again on every pass;
                                        // after the first activation the check does nothing.
                                        FamilySymbol wallType = handler_18_3_parameter.FamilySymbolVertex;
                                        if (!wallType.IsActive)
                                        {
                                            wallType.Activate();
                                        }
                                        // Places the corner family at the vertex. The null host
                                        // means it is not tied to any level or face.
                                        FamilyInstance newFi = doc.Create.NewFamilyInstance(vertex2.Point, wallType, null, StructuralType.NonStructural);

                                        Line line0 = vertex2.Curve0 as Line;
                                        Line line00 = line0.CreateReversed() as Line;
                                        Line line1 = vertex2.Curve1 as Line;

                                        // Angles of the incoming and outgoing edges in plan, in
                                        // radians, as returned by GetXYRotationAngle. They are
                                        // also logged in degrees.
                                        var rotationAngle0 = line0.GetXYRotationAngle();
                                        var rotationAngle1 = line1.GetXYRotationAngle();

                                        AppMain.LoggerShow($"point: {vertex2.Point.Print()}");
                                        AppMain.LoggerShow($"rotationAngle of line0: {rotationAngle0} >> {rotationAngle0.RadiansToDegrees()}");
                                        AppMain.LoggerShow($"rotationAngle of line1: {rotationAngle1} >> {rotationAngle1.RadiansToDegrees()}");

                                        // The instance is turned about a vertical axis through the
                                        // vertex. For a counterclockwise loop it is the incoming
                                        // edge angle plus π/2; otherwise it is the outgoing edge
                                        // angle minus π/2. For example, with an incoming edge
                                        // angle of 0, the counterclockwise case turns it by π/2
                                        // (90°).
                                        if (clockwise)
                                        {
                                            ElementTransformUtils.RotateElement(doc, newFi.Id, Line.CreateBound(vertex2.Point, new XYZ(vertex2.Point.X, vertex2.Point.Y, vertex2.Point.Z + 0.1)), rotationAngle0 + 1.5707963267948966);
                                        }
                                        else
                                        {
                                            ElementTransformUtils.RotateElement(doc, newFi.Id, Line.CreateBound(vertex2.Point, new XYZ(vertex2.Point.X, vertex2.Point.Y, vertex2.Point.Z + 0.1)), rotationAngle1 - 1.5707963267948966);
                                        }

                                        ElementTransformUtils.MoveElement(doc, newFi.Id, new XYZ(0, 0, 0.0.MMIntoFeet()));

                                        // The opening angle is 2π minus the angle that
                                        // GetAngleBtwLines reports between the reversed incoming
                                        // edge and the outgoing edge. The lofted solid is passed
                                        // to it as context. If that call gives π/2 at a square
                                        // corner, the value stored is 3π/2 (270°). The absolute
                                        // value is written to the family parameter.
                                        var rgbMax = (2.0 * Math.PI - line00.GetAngleBtwLines(line1, res));
                                        AppMain.LoggerShow($"::: ");
                                        AppMain.LoggerShow($"opening angle: {rgbMax} : {rgbMax.RadiansToDegrees()}");
                                        newFi?.LookupParameter("Угол раскрытия")?.Set(Math.Abs(rgbMax));
                                        newFi?.LookupParameter("h")?.Set(visota);
                                        newFi?.LookupParameter("R")?.Set(sferaRaius);

                                        // Writes 0 to the lock-status parameter of the new
                                        // instance. The same is done for each edge instance below.
                                        newFi?.get_Parameter(BuiltInParameter.ELEM_LOCK_STATUS)?.Set(0);

                                        // for line
                                        FamilySymbol wallTypeLine = handler_18_3_parameter.FamilySymbolLine;
                                        if (!wallTypeLine.IsActive)
                                        {
                                            wallTypeLine.Activate();
                                        }
                                        // The edge family is placed at the same vertex. With the
                                        // length set below, each edge of the outline gets one
                                        // instance running from its start corner.
                                        FamilyInstance newFiLine = doc.Create.NewFamilyInstance(vertex2.Point, wallTypeLine, null, StructuralType.NonStructural);

                                        // For a counterclockwise loop, the instance is rotated by
                                        // the incoming edge angle plus the opening angle minus π.
                                        // It is then mirrored in place across the vertical plane
                                        // through the outgoing edge. The false argument means no
                                        // copy is kept. In the other case it is simply rotated to
                                        // the outgoing edge angle.
                                        if (clockwise)
                                        {
                                            ElementTransformUtils.RotateElement(doc, newFiLine.Id, Line.CreateBound(vertex2.Point, new XYZ(vertex2.Point.X, vertex2.Point.Y, vertex2.Point.Z + 0.1)), rotationAngle0 + Math.Abs(rgbMax) - Math.PI);
                                            ElementTransformUtils.MirrorElements(doc, new List<ElementId> { newFiLine.Id }, Plane.CreateByThreePoints(line1.GetEndPoint(0), line1.GetEndPoint(1), new XYZ(line1.GetEndPoint(1).X, line1.GetEndPoint(1).Y, line1.GetEndPoint(1).Z + 0.1)), false);


                                        }
                                        else
                                        {
                                            ElementTransformUtils.RotateElement(doc, newFiLine.Id, Line.CreateBound(vertex2.Point, new XYZ(vertex2.Point.X, vertex2.Point.Y, vertex2.Point.Z + 0.1)), rotationAngle1);
                                        }

                                        ElementTransformUtils.MoveElement(doc, newFiLine.Id, new XYZ(0, 0, 0.0.MMIntoFeet()));

                                        // Length is taken from the outgoing edge. The h and R
                                        // values are the same adjusted height and radius given to
                                        // the corner instances.
                                        newFiLine?.LookupParameter("ADSK_Размер_Длина")?.Set(line1.Length);
                                        newFiLine?.LookupParameter("h")?.Set(visota);
                                        newFiLine?.LookupParameter("R")?.Set(sferaRaius);

                                        newFiLine?.get_Parameter(BuiltInParameter.ELEM_LOCK_STATUS)?.Set(0);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString());
                                }

                                // Committed even after a caught exception, so a partial set of
                                // instances can remain in the model.
                                ts.Commit();
                            }

                            using (Transaction ts = new Transaction(doc, TransactName.RegionDelete))
                            {
                                ts.Start();
                                try
                                {
                                    // The sketched region is only a drawing aid. It is removed
                                    // after the families are placed, in its own transaction, and
                                    // any failure is just logged.
                                    var idDeleted = doc.Delete(new List<ElementId>() { FRegion.Id });
                                    if (idDeleted != null)
                                    {
                                        AppMain.LoggerShow(string.Join(", ", idDeleted));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString());
                                }
                                ts.Commit();
                            }

                            // Вершины
                            var pointCenters = new FilteredElementCollector(doc)
                                ?.OfCategory(BuiltInCategory.OST_SecurityDevices)
                                ?.OfClass(typeof(FamilyInstance))?.ToElements();
                            // Every security-device family instance in the whole document is
                            // collected, not only those in the active view. Each one is then
                            // checked against the outline.
                            var collectionFI = new List<FamilyInstance>();
                            if (pointCenters != null && pointCenters.Count > 0)
                            {
                                foreach (var element in pointCenters)
                                {
                                    if (element is FamilyInstance fi)
                                    {
                                        collectionFI.Add(fi);
                                    }
                                }
                            }
                            if (collectionFI.Count > 0)
                            {
                                foreach (var fi in collectionFI)
                                {
                                    // Stays 0 when an instance has no LocationPoint. Such
                                    // instances are skipped further down, after the height lookup.
                                    double realOffsetBottom = 0;
                                    double fieldOffsetTop = 0;
                                    var locationPoint = fi.Location as LocationPoint;
                                    if (locationPoint != null)
                                    {
                                        realOffsetBottom = locationPoint.Point.Z;
                                    }

                                    var levelId = fi.LevelId;
                                    if (levelId != null && levelId != ElementId.InvalidElementId)
                                    {
                                        var level = doc.GetElement(levelId) as Level;
                                        if (level != null)
                                        {
                                            var elevation = level.Elevation;
                                        }
                                    }

                                    // The top of the device is its location Z plus the type's
                                    // ADSK_Размер_Высота, or 0 if that parameter is missing. The
                                    // marker is placed h below that top. For example, with Z = 3
                                    // ft, height 10 ft and h = 26.25 ft (8000 mm), the marker goes
                                    // at −13.25 ft. Instances without a LocationPoint are
                                    // skipped.
                                    var height = fi.Symbol.LookupParameter("ADSK_Размер_Высота")?.AsDouble() ?? 0.0;

                                    fieldOffsetTop = realOffsetBottom + height;

                                    if (locationPoint == null)
                                    {
                                        continue;
                                    }
                                    // Only the devices inside the drawn outline get a marker: a
                                    // vertical probe through the device must cross the lofted
                                    // outline.
                                    var probe = new XYZ(locationPoint.Point.X, locationPoint.Point.Y, listCurve[0].GetEndPoint(0).Z);
                                    if (res.IntersectWithCurve(Line.CreateBound(probe - XYZ.BasisZ, probe + XYZ.BasisZ), new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside }).SegmentCount == 0)
                                    {
                                        continue;
                                    }

                                    // Uses the device's plan position. The height is the device
                                    // top computed above minus h, so the marker sits one zone
                                    // height below the top.
                                    var point = new XYZ(locationPoint.Point.X, locationPoint.Point.Y, fieldOffsetTop - visota);

                                    // Each device marker gets its own transaction inside the
                                    // group. Only h and R are set on these markers; the opening
                                    // angle is left unset.
                                    using (Transaction ts = new Transaction(doc, "одиночные"))
                                    {
                                        ts.Start();
                                        FamilySymbol wallType = handler_18_3_parameter.FamilySymbolVertex;
                                        if (!wallType.IsActive)
                                        {
                                            wallType.Activate();
                                        }
                                        FamilyInstance newFi = doc.Create.NewFamilyInstance(point, wallType, null, StructuralType.NonStructural);
                                        newFi?.LookupParameter("h")?.Set(visota);

                                        newFi?.LookupParameter("R")?.Set(sferaRaius);

                                        ts.Commit();
                                    }

                                }
                            }




                            // Merges all transactions committed inside the group into a single
                            // entry named by the group. It is reached only if nothing threw inside
                            // the group block.
                            tg.Assimilate();
                        }








                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                    }

                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }

        }
        #endregion
    }

    /// <summary>
    /// Input carrier for the handler. Text setters turn user-entered numbers into feet, and
    /// read-only properties expose the results. The family symbols must be assigned before the
    /// handler runs, because the placement code activates them without a null check.
    /// </summary>
    public class handler_18_3_parameter
    {
        public BuiltInCategory BuiltInCategory { get; set; } = BuiltInCategory.OST_GenericModel;
        public FamilySymbol FamilySymbolVertex { get; set; }
        public FamilySymbol FamilySymbolLine { get; set; }

        public string FamilyNameVertex { get; set; } = "";
        public string FamilyNameLine { get; set; } = "";

        /// <summary>
        /// Lengths in internal feet. Each stays 0 until its matching text setter is called.
        /// </summary>
        private double sferaRadiusFeet;
        private double sferaVisotaFeet;
        private double tochnostFeet;
        private double borderOffsetFeet;
        private double levelOffsetFeet;

        /// <summary>
        /// Reads the text as metres. For example, "12.5" becomes 12500 mm and is then converted to
        /// feet. Text that cannot be parsed gives 8000 mm. double.TryParse uses the current
        /// culture, so the decimal separator follows the system settings.
        /// </summary>
        public string SferaRadiusText
        {
            set
            {
                if (double.TryParse(value, out double result))
                {
                    sferaRadiusFeet = (result * 1000.0).MMIntoFeet();
                }
                else
                {
                    sferaRadiusFeet = 8000.0.MMIntoFeet();
                }
            }
        }

        /// <summary>
        /// Same rule as the radius: the text is read as metres, and unparsable text gives 8000 mm.
        /// The handler then raises the radius to at least this height.
        /// </summary>
        public string SferaVisotaText
        {
            set
            {
                if (double.TryParse(value, out double result))
                {
                    sferaVisotaFeet = (result * 1000.0).MMIntoFeet();
                }
                else
                {
                    sferaVisotaFeet = 8000.0.MMIntoFeet();
                }
            }
        }

        /// <summary>
        /// Unlike the radius and height, this text is read as millimetres (it is multiplied by 1).
        /// So "500" means 500 mm, the same as the fallback used when parsing fails.
        /// </summary>
        public string TochnostText
        {
            set
            {
                if (double.TryParse(value, out double result))
                {
                    tochnostFeet = (result * 1.0).MMIntoFeet();
                }
                else
                {
                    tochnostFeet = 500.0.MMIntoFeet();
                }
            }
        }

        /// <summary>
        /// Read as metres, like the radius, so "0.5" gives 500 mm. Unparsable text also gives 500
        /// mm.
        /// </summary>
        public string BorderOffsetText
        {
            set
            {
                if (double.TryParse(value, out double result))
                {
                    borderOffsetFeet = (result * 1000.0).MMIntoFeet();
                }
                else
                {
                    borderOffsetFeet = 500.0.MMIntoFeet();
                }
            }
        }

        /// <summary>
        /// Read as millimetres with no scaling. Unparsable text gives 0.
        /// </summary>
        public string LevelOffsetText
        {
            set
            {
                if (double.TryParse(value, out double result))
                {
                    levelOffsetFeet = (result).MMIntoFeet();
                }
                else
                {
                    levelOffsetFeet = 0.0.MMIntoFeet();
                }
            }
        }

        public RMethod Method { get; set; }
        /// <summary>
        /// Write-only text input and read-only feet output: callers set the text and read the
        /// converted value. If no text is set, each getter returns 0.
        /// </summary>
        public double SferaRadiusFeet => sferaRadiusFeet;
        public double SferaVisotaFeet => sferaVisotaFeet;
        public double TochnostFeet => tochnostFeet;
        public double BorderOffsetFeet => borderOffsetFeet;
        public double LevelOffsetFeet => levelOffsetFeet;

        public bool Vzaimovliyanie { get; set; }
        public bool CheckOnlyRoof { get; set; }
        public bool CheckOnlyOutside { get; set; }
    }
}
