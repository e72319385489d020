/*
 * Splits one picked duct, used here as a conductor, into shorter segments and places a compensator
 * fitting between each pair of neighbouring segments. Handle takes the user's pick, computes
 * insert points along the duct's line, then creates the segments and the fittings in separate
 * transactions, rotating each fitting to follow the line. Later transactions connect the fittings
 * to the new segments, delete the picked duct only when every segment was created, reconnect the
 * fittings that were attached to it and add elbows where free ends meet at a right angle. A
 * transaction group wraps all of these steps, and its Assimilate merges them into a single undo
 * step.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using SolvoRio.Filters;
using RevitAsync.ExternalEvents;
using System.Linq;

namespace SolvoRio.Handlers
{
    /// <summary>
    /// External event handler that runs the compensator placement with a handler_17_parameter and
    /// returns a string result.
    /// </summary>
    public class handler_17_place_compensators : SyncGenericExternalEventHandler<handler_17_parameter, string>
    {
        /// <summary>
        /// Returns a fresh handler with no state copied; Uiapp and Doc are assigned again on every
        /// Handle call, so nothing needs to carry over.
        /// </summary>
        public override object Clone()
        {
            return new handler_17_place_compensators();
        }

        /// <summary>
        /// Adds the handler's Id to the type name, so log lines from different instances can be
        /// told apart.
        /// </summary>
        public override string GetName()
        {
            return $"{nameof(handler_17_place_compensators)}-{Id}";
        }

        /// <summary>
        /// Both properties are overwritten at the start of every Handle call and hold the
        /// application and document of the most recent run.
        /// </summary>
        private UIApplication Uiapp { get; set; }
        public Document Doc { get; set; }
    
        /// <summary>
        /// Returns null when the pick is cancelled or fails, and an empty string on every other
        /// path, including when nothing is created because the duct is too short.
        /// </summary>
        protected override string Handle(UIApplication uiapp, handler_17_parameter parameter)
        {
            AppMain.LoggerShow(GetName());

            // Ducts shorter than this are left untouched; the value is converted to feet before it
            // is compared with the curve length.
            const int min_len_leader_mm = 1000;
            // Used as the spacing between compensators, in the same feet units as the curve
            // length, since it is divided into that length and printed with FeetIntoMM.
            double step = parameter.DistanceBtwFittings; //set from UI
            // Gap left between the ends of two neighbouring segments around each compensator, in
            // feet. Each segment is shortened by half of it at every inner end.
            double dist_betw_in_fitting = parameter.DistanceBtwConnectors;//set from UI

            UIDocument uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            Document doc = uidoc.Document;
            Doc = doc;

            // Revit's internal length unit is feet, so the threshold must be converted before it
            // can be compared with Line.Length.
            double min_leader_len_ft = min_len_leader_mm.MMIntoFeet();

            Selection sel = uidoc.Selection;
            // Without a selection object there is nothing to pick, so the command ends with an
            // empty result.
            if (sel == null) return "";


            // Limits the pick to duct curves, so the element read back later can be cast to Duct.
            ElementOfBICFilter filter = new ElementOfBICFilter(new List<BuiltInCategory> { BuiltInCategory.OST_DuctCurves });

            IList<Reference> selRefList = null;
            Reference selRef = null;
            // Any exception from PickObject, including the one raised when the user presses
            // Escape, is treated as a cancel and returns null before anything in the model
            // changes.
            try
            {
                selRef = sel.PickObject(ObjectType.Element, filter,
                    "Указать проводник ");
                selRefList = new List<Reference>();
                selRefList.Add(selRef);
            }
            catch
            {
                // cancel operation
                return null;
            }

            // Looks up the duct-fitting type whose family name and type name both match the
            // requested symbol. First throws when no type matches, so a missing family ends Handle
            // with an exception before the transaction group starts.
            FamilySymbol symbleFitting = (new FilteredElementCollector(doc)
                .OfClass(typeof(FamilySymbol))
                    .Cast<FamilySymbol>().ToList())
                .Where(s => ((Element)s).Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctFitting)
                .Where(s => s.FamilyName.Equals(parameter.FamilySymbolFitting.FamilyName))
                    .Where(s => ((Element)s).Name.Equals(parameter.FamilySymbolFitting.Name))
                    .First();

            if (symbleFitting == null) return "";

            if (selRefList != null)
            {
                // Every transaction below runs inside this group. Assimilate at the end merges
                // them, so undo reverts the whole split in one step.
                using (TransactionGroup transGroup = new TransactionGroup(doc, TransactName.CompensatorsCreate))
                {
                    transGroup.Start();
                    foreach (var selectionObj in selRefList)
                    {
                        // The reference comes from a pick filtered to duct curves, so the cast
                        // normally succeeds. A null result skips all of the work for that
                        // reference.
                        Duct duct = doc.GetElement(selectionObj.ElementId) as Duct;
                        if (duct != null)
                        {
                            List<Duct> ducts = new List<Duct>();
                            ducts.Add(duct);

                            //newly created segments of the conductor:
                            List<Duct> newDucts = new List<Duct>();

                            //ducts connected through the fittings:
                            List<Duct> ductsForDel = new List<Duct>();

                            //connected Fittings
                            List<FamilyInstance> connectedFitting = new List<FamilyInstance>();

                            //all fittings
                            List<FamilyInstance> allFittingsOfDucts = new List<FamilyInstance>();

                            // Both collectors scan the whole document, so the helper calls below
                            // search every duct fitting and every duct in the model, not only
                            // those near the pick.
                            FilteredElementCollector coll = new FilteredElementCollector(doc).OfCategory(
                                BuiltInCategory.OST_DuctFitting);
                            foreach (var item in coll)
                            {
                                if (item is FamilyInstance)
                                {
                                    allFittingsOfDucts.Add((FamilyInstance)item);
                                }
                            }

                            //all ducts
                            FilteredElementCollector coll2 = new FilteredElementCollector(doc).OfCategory(
                                BuiltInCategory.OST_DuctCurves);
                            List<Duct> allDucts = new List<Duct>();
                            foreach (var item in coll2)
                            {
                                if (item is Duct)
                                {
                                    allDucts.Add((Duct)item);
                                }
                            }

                            //get connected fitting to pickedDuct
                            foreach (var use_duct in ducts)
                            {
                                // Gathers the fittings that CommonLibrary reports as connected to
                                // the picked duct. These are the fittings that later get joined to
                                // the new end segments.
                                foreach (var fit in CommonLibrary.GetConnectedFitting(use_duct, allFittingsOfDucts))
                                {
                                    connectedFitting.Add(fit);
                                }
                            }

                            // Duplicates are removed before logging and before the neighbour
                            // search, so a fitting reached twice is processed once.
                            connectedFitting = CommonLibrary.GetDistinctFamilyInstanes(connectedFitting).ToList();
                            for (int k = 0; k < connectedFitting.Count; k++)
                            {
                                AppMain.LoggerShow($"connectedFitting[{k}]: " + connectedFitting[k].Id.IntegerValue);
                            }

                            //get connected Ducts to all displayed fittings
                            ductsForDel = CommonLibrary.GetConnectedDucts(connectedFitting, allDucts).ToList();
                            // ductsForDel now holds the ducts attached to those fittings. Despite
                            // the name, these ducts are never deleted; they only take part in the
                            // elbow pass at the end.
                            for (int k = 0; k < ductsForDel.Count; k++)
                            {
                                AppMain.LoggerShow($"connectedDucts[{k}]: " + ductsForDel[k].Id.IntegerValue);
                            }

                            // The picked duct is itself attached to its own fittings, so it is
                            // found again among the neighbours. It is matched by integer id here
                            // and then removed from the list.
                            List<Duct> removeObjList = new List<Duct>();
                            foreach (var element in ducts)
                            {
                                foreach (var duc in ductsForDel)
                                {
                                    if (element.Id.IntegerValue == duc.Id.IntegerValue)
                                    {
                                        removeObjList.Add(duc);
                                    }
                                }
                            }

                            foreach (var rem in removeObjList)
                            {
                                ductsForDel.Remove(rem);
                            }

                            //create Ducts
                            List<XYZ> insertPoints = new List<XYZ> { };
                            List<FamilyInstance> fittings = new List<FamilyInstance>();
                            try
                            {
                                // Only straight ducts are handled. A duct whose location is not a
                                // Line is skipped, which leaves insertPoints empty, so the later
                                // deletion check keeps it.
                                foreach (var Conduct in ducts)
                                {
                                    var loc = ((Element)Conduct).Location as LocationCurve;
                                    if (loc != null)
                                    {
                                        Line locCurv = loc.Curve as Line;
                                        if (locCurv != null)
                                        {
                                            // Reversing the line makes the division start from the
                                            // other end. The rest piece then falls at the opposite
                                            // end, and original_direction further on points the
                                            // other way.
                                            if (parameter.StartOtherSide)
                                            {
                                                locCurv = locCurv.CreateReversed() as Line;
                                            }

                                            // Shorter ducts produce no insert points. The join,
                                            // delete and elbow transactions still run, but they
                                            // find nothing to act on.
                                            if (locCurv.Length >= min_leader_len_ft)
                                            {
                                                XYZ ductDirrection = locCurv.Direction;
                                                double curlen = locCurv.Length;
                                                // The angle to the Z axis is logged in degrees along
                                                // with the lengths; it is not used to place
                                                // anything.
                                                double ang1 = ductDirrection.AngleTo(XYZ.BasisZ);

                                                string deg_print = "угол: " + ang1 / Math.PI * 180;
                                                AppMain.LoggerShow(deg_print);

                                                string deg_print2 = "длина: " + (locCurv.Length).FeetIntoMM();
                                                AppMain.LoggerShow(deg_print2);
                                                string print_nip1 = "расстояние между проводниками: " + step.FeetIntoMM();
                                                AppMain.LoggerShow(print_nip1);
                                                string print_nip2 = "расстояние между коннекторами в семействе: " + dist_betw_in_fitting.FeetIntoMM();
                                                AppMain.LoggerShow(print_nip2);
                                                string print_nip3 = "минимальная длина проводника: " + (min_leader_len_ft).FeetIntoMM();
                                                AppMain.LoggerShow(print_nip3);

                                                AppMain.LoggerShow("symboFitting.Name: " + symbleFitting?.Name);
                                      
                                                if (symbleFitting != null)
                                                {
                                                    //определяем чему равна длина кусочка проводника, 
                                                    //который разобьем на сегменты длиной этот кусочек плюс зазор "step"  

                                                    int rest_original_division_num = Convert.ToInt32(Math.Truncate(curlen / step));
                                                    // The duct is cut into whole steps plus a shorter
                                                    // rest piece. Example: a length of 10.5 ft with a
                                                    // step of 3 ft gives 3 whole steps and a rest of 1.5
                                                    // ft.
                                                    double rest_part = curlen - rest_original_division_num * step;
                                                    AppMain.LoggerShow(string.Format("rest_part: {0}", rest_part.FeetIntoMM()));

                                                    // The start point comes first and the end point is
                                                    // added last, so N insert points yield N-1 segments
                                                    // and N-2 compensators, one at each inner point.
                                                    insertPoints.Add(locCurv.GetEndPoint(0));

                                                    //Ставить компенсатор надо в серединке каждого такого кусочка:
                                                    if (parameter.Center)
                                                    {
                                                        // Center mode moves every inner point by half the
                                                        // rest piece, so the rest is shared between both
                                                        // ends. For 10.5 ft with a 3 ft step, points fall at
                                                        // 3.75 and 6.75 ft, leaving 3.75 ft at each end.
                                                        // Evaluate takes a normalized parameter, which is
                                                        // why the distance is divided by curlen.
                                                        for (int i = 1;
                                                                i < rest_original_division_num;
                                                                i++)
                                                        {
                                                            insertPoints.Add(locCurv.Evaluate((rest_part / 2 + step * i) / curlen, true));
                                                        }
                                                    }

                                                    //(если нужно в серединке каждого зазора заранее рассчитанного):
                                                    else
                                                    {
                                                        // Without Center, the inner points sit at exact
                                                        // multiples of the step from the start, so the whole
                                                        // rest piece ends up in the last segment. With 10.5
                                                        // ft and a 3 ft step, points fall at 3 and 6 ft and
                                                        // the last segment is 4.5 ft.
                                                        for (int i = 1;
                                                                i < rest_original_division_num;
                                                                i++)
                                                        {
                                                            insertPoints.Add(locCurv.Evaluate((step * i) / curlen, true));
                                                        }
                                                    }

                                                    insertPoints.Add(locCurv.GetEndPoint(1));

                                                    #region Create Duct
                                                    // The system type of the picked conductor is
                                                    // used for every new segment.
                                                    Element ductSystem =
                                                        doc.GetElement(Conduct.get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM)?.AsElementId()
                                                        ?? ElementId.InvalidElementId);

                                                    //создаем воздуховоды между точками разбиения
                                                    try
                                                    {
                                                        // Each segment gets its own transaction. A failure
                                                        // rolls back only that one segment, so newDucts can
                                                        // end up shorter than insertPoints.Count - 1, and
                                                        // the deletion check later relies on exactly that
                                                        // count.
                                                        for (int n = 1; n < insertPoints.Count; n++)
                                                        {
                                                            using (Transaction trans = new Transaction(doc))
                                                            {
                                                                trans.Start($"делаем воздуховод {n}");
                                                                try
                                                                {
                                                                    // curlen is overwritten here with the segment
                                                                    // length, because the normalized parameters below
                                                                    // are taken along this segment and not along the
                                                                    // picked duct.
                                                                    Line newCurve = Line.CreateBound(insertPoints[n - 1], insertPoints[n]);
                                                                    curlen = newCurve.Length;
                                                                    // Moves the segment start half the connector gap
                                                                    // forward, so the fitting fits between two segments.
                                                                    // For a 3 ft segment and a 0.2 ft gap, the start
                                                                    // moves to 0.1 ft.
                                                                    XYZ newFormerPosition = newCurve.Evaluate(dist_betw_in_fitting / 2 / curlen, true);
                                                                    // The first segment starts exactly at the picked
                                                                    // duct's start, because no compensator sits there.
                                                                    if (n == 1)
                                                                    {
                                                                        newFormerPosition = newCurve.Evaluate(0.MMIntoFeet() / curlen, true);
                                                                    }


                                                                    // Pulls the segment end back by half the gap. For
                                                                    // the 3 ft segment with a 0.2 ft gap, the end sits
                                                                    // at 2.9 ft.
                                                                    XYZ newNewPosition = newCurve.Evaluate((curlen - dist_betw_in_fitting / 2) / curlen, true);
                                                                    // The last segment ends exactly at the picked duct's
                                                                    // end, for the same reason the first one starts at
                                                                    // its start.
                                                                    if (n == insertPoints.Count - 1)
                                                                    {
                                                                        newNewPosition = newCurve.Evaluate((curlen - 0.MMIntoFeet()) / curlen, true);
                                                                    }

                                                                    // The new segment uses the picked duct's system,
                                                                    // duct type and reference level. ductSystem is
                                                                    // resolved from the picked duct's system type
                                                                    // parameter before the loop.
                                                                    Duct newDuct = Duct.Create(doc, ductSystem.Id, Conduct.DuctType.Id,
                                                                        Conduct.ReferenceLevel.Id,
                                                                        newFormerPosition, newNewPosition);

                                                                    // The picked duct's size is copied onto the new
                                                                    // segment. When the picked duct has no such
                                                                    // parameter, 1 is written instead, and parameters
                                                                    // the new segment lacks are skipped.
                                                                    if (newDuct != null) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.Set(Conduct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.AsDouble() ?? 1);
                                                                    if (newDuct != null) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.Set(Conduct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.AsDouble() ?? 1);
                                                                    if (newDuct != null) newDuct.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.Set(Conduct.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.AsDouble() ?? 1);

                                                                    // The segment is recorded before the commit. If the
                                                                    // commit throws, the catch rolls back, but the
                                                                    // element stays in newDucts.
                                                                    newDucts.Add(newDuct);
                                                                    trans.Commit();
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    AppMain.LoggerShow(ex.ToString());
                                                                    // Only this segment is rolled back; the loop goes on
                                                                    // to the next pair of insert points.
                                                                    trans.RollBack();
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        AppMain.LoggerShow(ex.ToString());
                                                    }
                                                    #endregion

                                                    #region ставим компенсаторы в точках разбиения проводника
                                                    try
                                                    {
                                                        // Fittings go only at the inner insert points; the
                                                        // two ends of the picked duct get none.
                                                        for (int k = 1;
                                                                k < insertPoints.Count - 1;
                                                                k++)
                                                        {
                                                            // newDucts[k] is the segment that begins at insert
                                                            // point k when every segment was created. If the
                                                            // list is shorter, the index can run past its end,
                                                            // and the outer catch then stops placing any further
                                                            // fittings.
                                                            if (newDucts[k].Location is LocationCurve loccurve &&
                                                                loccurve.Curve is Line)
                                                            {
                                                                // The orientation comes from the possibly reversed
                                                                // line of the picked duct, so every compensator on
                                                                // it gets the same rotation.
                                                                XYZ original_direction = locCurv.Direction;                  //  Исходный Вектор
                                                                double rot_angle = 0;
                                                                double elevation_angle = 0;
                                                                XYZ normal_rot = new XYZ(0, -1, 0);
                                                                // For a line within 1e-5 of straight up or down
                                                                // there is no horizontal direction to turn toward,
                                                                // so the azimuth stays 0 and only a quarter-turn
                                                                // tilt about the default (0,-1,0) axis is applied.
                                                                if (original_direction.DistanceTo(XYZ.BasisZ) < 1e-5)              //  Если Вертикально вверх ну или очень близко
                                                                {
                                                                    elevation_angle = -Math.PI / 2;
                                                                }
                                                                else if (original_direction.DistanceTo(-XYZ.BasisZ) < 1e-5)         //  Если Вертикально вниз ну или очень близко
                                                                {
                                                                    elevation_angle = +Math.PI / 2;
                                                                }
                                                                else
                                                                {
                                                                    //  Угол Азимутального поворота
                                                                    int XASp = Math.Sign(original_direction.Y);
                                                                    // When Y is 0, the sign is taken as positive, so a
                                                                    // line along -X gives an azimuth of +π instead of 0.
                                                                    if (XASp == 0) { XASp = 1; }
                                                                    // The azimuth is the angle between the horizontal
                                                                    // projection and the X axis, carrying the sign of Y.
                                                                    // Example: direction (0,1,0) gives π/2, and (0,-1,0)
                                                                    // gives -π/2.
                                                                    rot_angle = new XYZ(original_direction.X, original_direction.Y, 0).AngleTo(XYZ.BasisX) * XASp;

                                                                    //  Угол Вертикального поворота
                                                                    int ZASp = Math.Sign(original_direction.Z);
                                                                    // When the line is horizontal, the sign is taken as
                                                                    // positive; elevation_angle is 0 in that case
                                                                    // anyway.
                                                                    if (ZASp == 0) { ZASp = 1; }
                                                                    // The vertical tilt axis is the normal of the
                                                                    // vertical plane through the conductor and the point
                                                                    // 1 ft below its end (above it when the end is below
                                                                    // zero). That normal is horizontal and perpendicular
                                                                    // to the conductor.
                                                                    normal_rot = Plane.CreateByThreePoints(
                                                                        locCurv.GetEndPoint(0),
                                                                        locCurv.GetEndPoint(1),
                                                                        new XYZ(locCurv.GetEndPoint(1).X, locCurv.GetEndPoint(1).Y, locCurv.GetEndPoint(1).Z >= 0 ? locCurv.GetEndPoint(1).Z - 1 : locCurv.GetEndPoint(1).Z + 1)).Normal;

                                                                    // The tilt is the angle between the line and its
                                                                    // horizontal projection, negated for rising lines.
                                                                    // Example: direction (1,0,1)/√2 gives a tilt of
                                                                    // -π/4, and (1,0,-1)/√2 gives +π/4.
                                                                    elevation_angle = -original_direction.AngleTo(new XYZ(
                                                                        original_direction.X, original_direction.Y, 0)) * ZASp;
                                                                }

                                                                // Each compensator gets its own transaction, so one
                                                                // failed placement is rolled back without undoing
                                                                // the others.
                                                                using (Transaction trans = new Transaction(doc))     // транзакция открытая для каждого семейства
                                                                {
                                                                    trans.Start($"ставим компенсатор {k}");

                                                                    try
                                                                    {
                                                                        XYZ location = insertPoints[k];
                                                                        AppMain.LoggerShow("ставим компенсатор в точке:" + location.Print() + ": ");

                                                                        // A family type must be active before an instance of
                                                                        // it can be created, so it is activated here on
                                                                        // first use.
                                                                        if (!symbleFitting.IsActive) { symbleFitting.Activate(); }
                                                                        // The fitting is placed at the insert point on the
                                                                        // picked duct's reference level, with no
                                                                        // orientation; the transforms below turn it to match
                                                                        // the line.
                                                                        FamilyInstance fitting = doc.Create.NewFamilyInstance(location, symbleFitting,
                                                                        Conduct.ReferenceLevel, StructuralType.NonStructural);


                                                                        if (fitting != null)
                                                                        {
                                                                            XYZ locat = insertPoints[k];

                                                                            ElementTransformUtils.RotateElement(doc, fitting.Id,
                                                                                        Line.CreateBound(locat,
                                                                                        new XYZ(locat.X, locat.Y, locat.Z + 0.1)), rot_angle);


                                                                            // Shifts the fitting down by the elevation of the
                                                                            // reference level, after the azimuth turn and before
                                                                            // the tilt.
                                                                            ElementTransformUtils.MoveElement(doc, fitting.Id,
                                                                            new XYZ(0, 0, -Conduct.ReferenceLevel.Elevation));

                                                                            // The tilt is skipped for horizontal lines, where
                                                                            // elevation_angle is zero or within 0.0001 radians
                                                                            // of it.
                                                                            if (Math.Abs(elevation_angle) > 0.0001)
                                                                            {
                                                                                ElementTransformUtils.RotateElement(doc, fitting.Id,
                                                                                Line.CreateUnbound(locat, normal_rot), elevation_angle);
                                                                            }

                                                                            // A shared parameter, found by its GUID, receives
                                                                            // the integer id of the picked duct. Fittings that
                                                                            // lack this parameter are skipped.
                                                                            fitting.get_Parameter(new Guid("6fe58d68-4afc-4e3d-866e-6a69aaaa13cc"))?.Set(Conduct.Id.IntegerValue);

                                                                            fittings.Add(fitting);
                                                                        }
                                                                        // Fittings that come back null are not added to the
                                                                        // list, but their transaction still commits.
                                                                        trans.Commit();
                                                                    }
                                                                    catch (Exception ex)
                                                                    {
                                                                        AppMain.LoggerShow(ex.ToString());
                                                                        trans.RollBack();
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        AppMain.LoggerShow(ex.ToString());
                                                    }
                                                    #endregion
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                AppMain.LoggerShow(ex.ToString());
                            }

                            #region джоиним фитинги
                            // Each connector of every placed compensator is linked to a new
                            // segment's connector that CommonLibrary.GetConnector returns within a
                            // 5 mm tolerance. This is possible because the segments end half the
                            // connector gap from each insert point.
                            using (Transaction createFittings = new Transaction(doc, TransactName.JoinFittings))
                            {
                                createFittings.Start();
                                try
                                {
                                    foreach (FamilyInstance fit in fittings)
                                    {
                                        AppMain.LoggerShow(fit.Id.IntegerValue.ToString());
                                        foreach (Connector conct in fit.MEPModel.ConnectorManager.Connectors)
                                        {
                                            Connector concDuct = CommonLibrary.GetConnector(conct, newDucts, 5.MMIntoFeet());

                                            if (concDuct != null)
                                            {
                                                conct.ConnectTo(concDuct);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString());
                                }
                                // The commit runs even when the loop threw partway, so connections
                                // already made are kept.
                                createFittings.Commit();
                            }
                            #endregion

                            #region удаляем лишнее
                            using (Transaction delDucts = new Transaction(doc, TransactName.DuctsDelete))
                            {
                                delDucts.Start();
                                try
                                {
                                    List<ElementId> elIdsDel = new List<ElementId>();

                                    foreach (var item in ducts)
                                        elIdsDel.Add(item.Id);

                                    AppMain.LoggerShow("will be deleted:");
                                    foreach (var item in elIdsDel)
                                    {
                                        AppMain.LoggerShow(item.IntegerValue.ToString());
                                    }

                                    // The picked duct is deleted only when it produced insert
                                    // points and every segment was created. If a segment failed,
                                    // the original stays in place next to the partial result.
                                    if (insertPoints.Count > 1 && newDucts.Count == insertPoints.Count - 1)
                                        doc.Delete(elIdsDel);
                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString());
                                }

                                delDucts.Commit();
                            }
                            #endregion

                            #region джоиним сегменты первичного проводника
                            // Deleting the picked duct frees the connectors of the fittings it was
                            // attached to. Each free connector is joined to a free end of a new
                            // segment whose origin lies within 40 mm of it.
                            using (Transaction createFittings = new Transaction(doc, TransactName.CreateFittings))
                            {
                                createFittings.Start();
                                try
                                {
                                    foreach (var ff in connectedFitting)
                                    {
                                        var mm = ff.MEPModel;
                                        if (mm != null)
                                        {
                                            var cm = mm.ConnectorManager;
                                            if (cm != null)
                                            {
                                                var cons = cm.Connectors;
                                                if (cons != null)
                                                {
                                                    foreach (Connector c in cons)
                                                    {
                                                        if (!c.IsConnected)
                                                        {
                                                            foreach (Duct d in newDucts)
                                                            {
                                                                var c_mng = d.ConnectorManager;
                                                                if (c_mng != null)
                                                                {
                                                                    foreach (Connector d_conn in c_mng.Connectors)
                                                                    {
                                                                        // Both connectors must still be free; a failed
                                                                        // connection is logged and the search continues with
                                                                        // the next connector.
                                                                        if (!d_conn.IsConnected && (d_conn.Origin.DistanceTo(c.Origin) < 40.MMIntoFeet()))
                                                                        {
                                                                            try
                                                                            {
                                                                                d_conn.ConnectTo(c);
                                                                            }
                                                                            catch (Exception ex)
                                                                            {
                                                                                AppMain.LoggerShow(ex.ToString());
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }

                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString());
                                }
                                createFittings.Commit();
                            }

                            // Free ends of the new segments and of the neighbour ducts are paired
                            // with new-segment connectors found within 40 mm, and an elbow is
                            // created for each pair.
                            using (Transaction createFittingsElbow = new Transaction(doc, TransactName.CreateElbowFittings))
                            {
                                createFittingsElbow.Start();
                                try
                                {
                                    List<Duct> dts = new List<Duct>();
                                    foreach (Duct d in newDucts)
                                    {
                                        dts.Add(d);
                                    }
                                    foreach (Duct d in ductsForDel)
                                    {
                                        dts.Add(d);
                                    }
                                    foreach (Duct d in dts)
                                    {
                                        var loc = d.Location as LocationCurve;
                                        if (loc != null)
                                        {
                                            Line dCurv = loc.Curve as Line;
                                            if (dCurv != null)
                                            {
                                                try
                                                {
                                                    foreach (Connector c_mep in d.ConnectorManager.Connectors)
                                                    {
                                                        if (!c_mep.IsConnected)
                                                        {
                                                            Connector d_connec = CommonLibrary.GetConnector(c_mep, newDucts, 40.MMIntoFeet());
                                                            if (d_connec != null)
                                                            {
                                                                // An elbow is made only when the two connectors' Z
                                                                // axes meet at a right angle, within 0.0001 radians.
                                                                // Straight or other-angled meetings are left open.
                                                                if (!d_connec.IsConnected &&
                                                                    (Math.Abs(d_connec.CoordinateSystem.BasisZ.AngleTo(c_mep.CoordinateSystem.BasisZ) - Math.PI / 2) < 0.0001))
                                                                {
                                                                    try
                                                                    {
                                                                        doc.Create.NewElbowFitting(c_mep, d_connec);
                                                                    }
                                                                    catch (Exception ex)
                                                                    {
                                                                        AppMain.LoggerShow(ex.ToString());
                                                                    }
                                                                }
                                                            }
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
                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString());
                                }
                                createFittingsElbow.Commit();
                            }
                            #endregion
                        }
                    }
                    // Merges every transaction committed inside the group into one undo step named
                    // after the group.
                    transGroup.Assimilate();
                }
            }
            else
            {
                return "";
            }

            // The result string carries no information; the model changes and the log are the only
            // output.
            return "";
        }
    }
}
