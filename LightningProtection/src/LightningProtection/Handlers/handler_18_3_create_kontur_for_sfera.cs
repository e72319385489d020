/*
 * Lets the user draw a rectangular filled region on a floor plan, then turns its first boundary
 * loop into a ring of vertex and edge family instances carrying sphere radius and height values,
 * and deletes the region. Handle posts Revit's rectangular filled region command and subscribes to
 * DocumentChanged. That handler catches the new FilledRegion and defers the real work to a
 * one-shot Idling handler, because Revit forbids editing the document inside DocumentChanged. The
 * class fields carry the parameter, region and UIApplication across these three calls. All edits
 * in Idling run inside one TransactionGroup, which is assimilated into a single undo step.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using LightningProtection.Models;

using RevitAsync.ExternalEvents;

using System;
using System.Collections.Generic;
using System.Linq;

namespace LightningProtection.Handlers
{
    /// <summary>
    /// Instances are cloned per run through Clone, so field state belongs to one run of the posted
    /// command and its two event callbacks.
    /// </summary>
    public class handler_18_3_create_kontur_for_sfera : SyncGenericExternalEventHandler<handler_18_3_parameter, string>
    {
        #region Clone
        public override object Clone() => new handler_18_3_create_kontur_for_sfera();
        public override string GetName() => GetType().Name ?? "";
        #endregion

        /// <summary>
        /// Set in Application_DocumentChanged and read in Uiapp_Idling; null means no filled region
        /// was captured, and Idling then does nothing.
        /// </summary>
        private Autodesk.Revit.DB.FilledRegion FRegion { get; set; } = null;

        /// <summary>
        /// Kept because Handle returns before the region exists; Idling later reads the radius, the
        /// height and both family symbols from it.
        /// </summary>
        private handler_18_3_parameter handler_18_3_parameter { get; set; } = null;
        /// <summary>
        /// Needed so Application_DocumentChanged, whose sender is the Application rather than the
        /// UIApplication, can subscribe to Idling.
        /// </summary>
        private UIApplication Uiapp { get; set; } = null;
        public Document Doc { get; set; } = null;

        protected override string Handle(UIApplication uiapp, handler_18_3_parameter parameter)
        {
            AppMain.LoggerShow($"-> {GetName()}");
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            Document doc = uidoc.Document;
            Doc = doc;
            handler_18_3_parameter = parameter;
            try
            {
                // Only a ViewPlan is accepted; any other active view just shows a message and
                // posts nothing.
                if (uidoc.Document.ActiveView is Autodesk.Revit.DB.ViewPlan plan)
                {
                    Autodesk.Revit.DB.Level lev = plan.GenLevel;
                    // Falls back to the first Level in the document when the plan has no
                    // associated level.
                    if (lev == null) lev = new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Level)).ToArray().FirstOrDefault() as Autodesk.Revit.DB.Level;
                    // PostCommand only queues the command; it runs after this handler returns, so
                    // the result has to be caught later through DocumentChanged.
                    RevitCommandId commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.RectangularFilledRegion);
                    uidoc.Application.PostCommand(commandId);

                    // Subscribed after posting so the next document change, normally the user
                    // finishing the region, reaches the callback.
                    uiapp.Application.DocumentChanged += Application_DocumentChanged;
                }
                else
                {
                    AppMain.ShowInformView("Перейдите на План этажа");
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
            AppMain.LoggerShow($"<- {GetName()}");
            // Returns an empty string whether or not the command was posted or an exception was
            // logged.
            return "";
        }

        /// <summary>
        /// Reacts to the first document change after Handle and unsubscribes itself at once, so any
        /// later change is ignored even if no filled region was added.
        /// </summary>
        private void Application_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            try
            {
                var application = sender as Application;
                AppMain.LoggerShow($"DocumentChanged");
                if (application != null)
                {
                    application.DocumentChanged -= Application_DocumentChanged;

                    var addedElements = e.GetAddedElementIds();
                    foreach (var id in addedElements)
                    {
                        // Each added FilledRegion overwrites FRegion and subscribes Idling again,
                        // so with several regions the last one found is the one processed.
                        if (e.GetDocument().GetElement(id) is Autodesk.Revit.DB.FilledRegion region)
                        {
                            AppMain.LoggerShow($"{region.Name}");
                            this.FRegion = region;
                            Uiapp.Idling += new EventHandler<IdlingEventArgs>(Uiapp_Idling);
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
        /// Does the modelling once Revit is idle and editing is allowed; it unsubscribes first so
        /// it runs a single time per captured region.
        /// </summary>
        private void Uiapp_Idling(object sender, IdlingEventArgs e)
        {
            try
            {
                if (sender is UIApplication uiapp)
                {
                    AppMain.LoggerShow($"Idling");
                    AppMain.LoggerShow($"{sender.GetType().Name}");
                    Uiapp.Idling -= Uiapp_Idling;

                    if (FRegion == null) return;

                    UIDocument uidoc = uiapp.ActiveUIDocument;
                    Document doc = uidoc.Document;
                    View viiew = uidoc.ActiveView;
                    Autodesk.Revit.DB.Level lev = uidoc.Document.ActiveView.GenLevel;
                    if (lev == null) lev = new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Level)).ToArray().FirstOrDefault() as Autodesk.Revit.DB.Level;
                    // Boundaries come from the stored region; the loop below reads only the first
                    // CurveLoop and ignores any holes.
                    IList<CurveLoop> allBoundaries = this.FRegion.GetBoundaries();

                    var curves = new List<Curve>();
                    bool clockwise = true;
                    foreach (var t in allBoundaries)
                    {
                        foreach (Curve o in t)
                        {
                            curves.Add(o);
                        }
                        // clockwise takes the result of IsCounterclockwise about +Z for that first
                        // loop and later picks which rotation formula is used.
                        clockwise = t.IsCounterclockwise(XYZ.BasisZ);
                        AppMain.LoggerShow($"clockwise: {clockwise}");
                        break;
                    }

                    var vertex2Curves = new List<Vertex2Curves>();

                    CurveLoop curveLoop0 = new CurveLoop();
                    CurveLoop curveLoop1 = new CurveLoop();
                    // Only Line segments enter the two loops, and each copy is raised 0.1 ft, so
                    // the loft below builds a thin prism standing on the region outline.
                    foreach (var curve in curves)
                    {
                        if (curve is Line line)
                        {
                            var line0 = Line.CreateBound(new XYZ(line.GetEndPoint(0).X, line.GetEndPoint(0).Y, line.GetEndPoint(0).Z + 0.1),
                                new XYZ(line.GetEndPoint(1).X, line.GetEndPoint(1).Y, line.GetEndPoint(1).Z + 0.1));
                            curveLoop0.Append(line);
                            curveLoop1.Append(line0);
                        }
                    }

                    // The lofted solid is passed to GetAngleBtwLines when each vertex's opening
                    // angle is computed.
                    var solid = GeometryCreationUtilities.CreateLoftGeometry([curveLoop0, curveLoop1],
                        new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));



                    // Builds one entry per vertex pairing the incoming edge with the outgoing edge
                    // at the outgoing edge's start point; the first entry wraps the last curve to
                    // the first.
                    var vertex2Curv = new Vertex2Curves();
                    vertex2Curv.Curve0 = curves[curves.Count - 1];
                    vertex2Curv.Curve1 = curves[0];
                    vertex2Curv.Point = curves[0].GetEndPoint(0);
                    vertex2Curves.Add(vertex2Curv);

                    // For a rectangle with edges c0..c3 this gives the pairs (c3,c0), (c0,c1),
                    // (c1,c2), (c2,c3), one per corner.
                    for (int i = 1; i < curves.Count; i++)
                    {
                        var vertex2Curv0 = new Models.Vertex2Curves();
                        vertex2Curv0.Curve0 = curves[i - 1];
                        vertex2Curv0.Curve1 = curves[i];
                        vertex2Curv0.Point = curves[i].GetEndPoint(0);
                        vertex2Curves.Add(vertex2Curv0);
                    }

                    try
                    {
                        double r = this.handler_18_3_parameter.SferaRadiusFeet;
                        double h = this.handler_18_3_parameter.SferaVisotaFeet;
                        // Values under 500 mm fall back to 8000 mm; then the radius is raised to
                        // at least the height, so r = 8000 mm and h = 10000 mm end as r = h =
                        // 10000 mm.
                        if (r < DoubleIntExtension.MMIntoFeet(500)) r = DoubleIntExtension.MMIntoFeet(8000);
                        if (h < DoubleIntExtension.MMIntoFeet(500)) h = DoubleIntExtension.MMIntoFeet(8000);
                        if (r < h) r = h;
                        using (TransactionGroup tg = new TransactionGroup(doc))
                        {
                            tg.Start(TransactName.CreateZonaZaschiti);
                            // Создание контура
                            using (var t = new Transaction(doc, TransactName.CreateZonaZaschiti))
                            {
                                t.Start();
                                try
                                {
                                    // Each vertex gets two instances, a vertex family and an edge
                                    // family, both placed at the vertex point and turned about a
                                    // vertical axis through it.
                                    foreach (var vertex2Curves0 in vertex2Curves)
                                    {
                                        FamilySymbol symb = this.handler_18_3_parameter.FamilySymbolVertex;
                                        if (symb.IsActive == false) symb.Activate();
                                        FamilyInstance instance = doc.Create.NewFamilyInstance(vertex2Curves0.Point, symb, null, StructuralType.NonStructural);

                                        // The as casts assume both edges are Lines, which the
                                        // loops above only guarantee for the curves that went into
                                        // the solid.
                                        var curve0 = vertex2Curves0.Curve0 as Line;
                                        var curve1_0 = curve0.CreateReversed() as Line;
                                        var curve1 = vertex2Curves0.Curve1 as Line;
                                        double rotationAngle = curve0.GetXYRotationAngle();
                                        double rotationAngle0 = curve1.GetXYRotationAngle();

                                        AppMain.LoggerShow($"point: {vertex2Curves0.Point.Print()}");
                                        AppMain.LoggerShow($"rotationAngle of line0: {rotationAngle} >> {rotationAngle.RadiansToDegrees()}");
                                        AppMain.LoggerShow($"rotationAngle of line1: {rotationAngle0} >> {rotationAngle0.RadiansToDegrees()}");

                                        // The vertical axis is a 0.1 ft segment up from the point;
                                        // with the clockwise flag set the vertex turns to the
                                        // incoming edge's angle plus 90 degrees, otherwise to the
                                        // outgoing edge's angle minus 90 degrees.
                                        if (clockwise == true)
                                            ElementTransformUtils.RotateElement(doc, instance.Id, Line.CreateBound(vertex2Curves0.Point, new XYZ(vertex2Curves0.Point.X, vertex2Curves0.Point.Y, vertex2Curves0.Point.Z + 0.1)), rotationAngle + 0.5 * Math.PI);
                                        else
                                            ElementTransformUtils.RotateElement(doc, instance.Id, Line.CreateBound(vertex2Curves0.Point, new XYZ(vertex2Curves0.Point.X, vertex2Curves0.Point.Y, vertex2Curves0.Point.Z + 0.1)), rotationAngle0 - 0.5 * Math.PI);
                                        ElementTransformUtils.MoveElement(doc, instance.Id, new XYZ(0.0, 0.0, DoubleIntExtension.MMIntoFeet(0)));

                                        // The opening angle is 2π minus the angle GetAngleBtwLines
                                        // returns for the reversed incoming edge and the outgoing
                                        // edge; a returned π/2 gives 3π/2, and its absolute value
                                        // is stored.
                                        double rotationAngle01 = 2.0 * Math.PI - curve1_0.GetAngleBtwLines(curve1, solid);
                                        AppMain.LoggerShow($"::: ");
                                        AppMain.LoggerShow($"opening angle: {rotationAngle01} : {rotationAngle01.RadiansToDegrees()}");

                                        // Parameters are looked up by name with null-conditional
                                        // calls, so a family lacking one of them is skipped
                                        // silently instead of throwing.
                                        instance?.LookupParameter("Угол раскрытия")?.Set(Math.Abs(rotationAngle01));
                                        instance?.LookupParameter("h")?.Set(h);
                                        instance?.LookupParameter("R")?.Set(r);
                                        instance?.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM)?.Set(0);

                                        symb = this.handler_18_3_parameter.FamilySymbolLine;
                                        if (symb.IsActive == false) symb.Activate();
                                        instance = doc.Create.NewFamilyInstance(vertex2Curves0.Point, symb, null, StructuralType.NonStructural);

                                        // With the clockwise flag set, the edge instance is turned
                                        // by incoming angle plus opening angle minus π and then
                                        // mirrored in place (no copy) in the vertical plane
                                        // through the outgoing edge; otherwise it just takes the
                                        // outgoing edge's angle.
                                        if (clockwise == true)
                                        {
                                            ElementTransformUtils.RotateElement(doc, instance.Id, Line.CreateBound(vertex2Curves0.Point, new XYZ(vertex2Curves0.Point.X, vertex2Curves0.Point.Y, vertex2Curves0.Point.Z + 0.1)), rotationAngle + Math.Abs(rotationAngle01) - 1.0 * Math.PI);
                                            ElementTransformUtils.MirrorElements(doc, new List<ElementId>() { instance.Id }, Plane.CreateByThreePoints(curve1.GetEndPoint(0), curve1.GetEndPoint(1), new XYZ(curve1.GetEndPoint(1).X, curve1.GetEndPoint(1).Y, curve1.GetEndPoint(1).Z + 0.1)), false);
                                        }
                                        else
                                        {
                                            ElementTransformUtils.RotateElement(doc, instance.Id, Line.CreateBound(vertex2Curves0.Point, new XYZ(vertex2Curves0.Point.X, vertex2Curves0.Point.Y, vertex2Curves0.Point.Z + 0.1)), rotationAngle0);
                                        }
                                        ElementTransformUtils.MoveElement(doc, instance.Id, new XYZ(0.0, 0.0, DoubleIntExtension.MMIntoFeet(0)));

                                        // The edge instance's length is the outgoing edge's
                                        // length, so each edge of the outline is covered once,
                                        // starting at its own start vertex.
                                        instance?.LookupParameter("ADSK_Размер_Длина")?.Set(curve1.Length);
                                        instance?.LookupParameter("h")?.Set(h);
                                        instance?.LookupParameter("R")?.Set(r);
                                        instance?.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM)?.Set(0);
                                    }
                                    // A failure anywhere in the loop rolls back every instance
                                    // created so far; the region deletion below still runs in its
                                    // own transaction.
                                    t.Commit();
                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString());
                                    if (t.HasStarted())
                                    {
                                        t.RollBack();
                                    }
                                }
                            }

                            using (var t = new Transaction(doc, TransactName.RegionDelete))
                            {
                                t.Start();
                                try
                                {
                                    // Revit returns the ids of all elements it deleted, including
                                    // dependents, and these are logged.
                                    var unchangedIds = doc.Delete(new List<ElementId>() { this.FRegion.Id });
                                    if (unchangedIds != null) AppMain.LoggerShow($"{string.Join(", ", unchangedIds)}");
                                    t.Commit();
                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString());
                                    if (t.HasStarted())
                                    {
                                        t.RollBack();
                                    }
                                }
                            }

                            // Collects every Generic Model family instance in the document, not
                            // only the ones just created, so instances from before this run are
                            // processed too.
                            var elements = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_GenericModel)
                                ?.OfClass(typeof(FamilyInstance))
                                ?.ToElements();
                            var vertexss = new List<FamilyInstance>();
                            if (elements != null && elements.Count > 0)
                            {
                                foreach (var element in elements)
                                {
                                    if (element is FamilyInstance instance)
                                    {
                                        vertexss.Add(instance);
                                    }
                                }
                            }
                            // Instances without a point location or without a resolvable level are
                            // skipped.
                            if (vertexss.Count > 0)
                            {
                                foreach (var instance in vertexss)
                                {
                                    double zzHost = 0;
                                    double zzInstance = 0;
                                    if (instance.Location is LocationPoint location)
                                    {
                                        zzInstance = location.Point.Z;
                                    }
                                    else
                                    {
                                        continue;
                                    }

                                    double levelElevation = 0;
                                    var levId = instance.LevelId;
                                    if (levId != null)
                                    {
                                        if (doc.GetElement(levId) is Autodesk.Revit.DB.Level level)
                                        {
                                            levelElevation = level.Elevation;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }

                                    FamilySymbol symb = instance.Symbol;
                                    // The top of each instance is its location Z plus its type's
                                    // ADSK_Размер_Высота, taken as 0 when the parameter is absent.
                                    double hInstanceFeet = symb.LookupParameter("ADSK_Размер_Высота")?.AsDouble() ?? 0.0;
                                    zzHost = zzInstance + hInstanceFeet;

                                    // The new vertex goes straight below that top by the sphere
                                    // height h, e.g. top 30 ft and h 26.25 ft give Z 3.75 ft.
                                    var newPoint = new XYZ(location.Point.X, location.Point.Y, zzHost - h);
                                    // Each single instance gets its own transaction, so one
                                    // failure rolls back only that instance.
                                    using (var t = new Transaction(doc, "одиночные"))
                                    {
                                        t.Start();
                                        try
                                        {
                                            FamilySymbol symb0 = this.handler_18_3_parameter.FamilySymbolVertex;
                                            if (symb0.IsActive == false) symb0.Activate();
                                            var instance0 = doc.Create.NewFamilyInstance(newPoint, symb0, null, StructuralType.NonStructural);

                                            instance0?.LookupParameter("h")?.Set(h);
                                            instance0?.LookupParameter("R")?.Set(r);
                                            t.Commit();
                                        }
                                        catch (Exception ex)
                                        {
                                            AppMain.LoggerShow(ex.ToString());
                                            if (t.HasStarted())
                                            {
                                                t.RollBack();
                                            }
                                        }
                                    }
                                }
                            }
                            // Merges the three kinds of transactions into one undo entry named by
                            // the group.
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

    }
}
