/*
 * Geometry and connectivity helpers over the Revit API. They test one curve loop against another,
 * find ducts, fittings and connectors that touch, split curves and lines into ordered point lists,
 * and work out how a support family instance is turned and offset in plan. The point-list routines
 * share one pattern: gather candidate points, sort them by straight-line distance from a start
 * point, then drop the second and second-to-last points when these lie within Minimum of the ends.
 * Minimum is public, static and settable, so changing it changes every one of those routines at
 * once. Several methods catch failures, pass them to AppMain.LoggerShow and then return their
 * default value.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using DoubleExtensions;
using SolvoRio.PlacingLightning;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvoRio
{
    /// <summary>
    /// Holds no state apart from Minimum. Every member is static, and most take a Revit type
    /// (CurveLoop, XYZ, FamilySymbol or FamilyInstance) as an extension receiver.
    /// </summary>
    public static class CommonLibrary
    {
        /// <summary>
        /// Returns true when a chord drawn across the boundary loop crosses any curve of the
        /// checked loop. Each chord runs from a sample point on the boundary (each curve's start
        /// and its quarter, half and three-quarter points) to the midpoint of every boundary curve
        /// more than 50 mm away. The first chord that Intersect reports as Overlap with a checked
        /// curve ends the search. A four-curve boundary gives 16 sample points and up to 64 chords.
        /// If no chord meets the checked loop, the result is false.
        /// </summary>
        public static bool IsInsideOfCurveLoop(this CurveLoop checkedCurveLoop, CurveLoop boundaryCurveLoop)
        {
            try
            {
                // This is reference equality, so two null loops or the same instance count as
                // inside. Two distinct loops with identical geometry fall through to the chord
                // test.
                if (checkedCurveLoop == boundaryCurveLoop) return true;
                // A null boundary with a non-null checked loop gets past both checks. The foreach
                // over it then throws, the catch logs the exception, and the method returns false.
                if (checkedCurveLoop == null) return false;

                // Evaluate is called with normalized parameters (true), so 0.25, 0.5 and 0.75 are
                // fractions of each curve whatever its length.
                List<XYZ> points = new List<XYZ>();
                foreach (Curve curve in boundaryCurveLoop)
                {
                    points.Add(curve.GetEndPoint(0));
                    points.Add(curve.Evaluate(0.25, true));
                    points.Add(curve.Evaluate(0.5, true));
                    points.Add(curve.Evaluate(0.75, true));
                }
                foreach (var point in points)
                {
                    foreach (Curve curve in boundaryCurveLoop)
                    {
                        var curpoint = curve.Evaluate(0.5, true);
                        // Skips pairs 50 mm apart or closer. This includes a curve's own midpoint
                        // sample, which sits at distance zero and could not be turned into a line
                        // by Line.CreateBound.
                        if (point.DistanceTo(curpoint) > DoubleIntExtension.MMIntoFeet(50))
                        {
                            Line line = Line.CreateBound(point, curpoint);

                            foreach (Curve cCurve in checkedCurveLoop)
                            {
                                if (line.Intersect(cCurve, out IntersectionResultArray intersectionResults) == SetComparisonResult.Overlap)
                                    return true;
                            }
                        }
                    }  
                }
            }
            catch (Exception exception)
            {
                // Any exception during the chord tests is logged, and the method reports false
                // instead of throwing.
                AppMain.LoggerShow(exception.ToString());
            }
            return false;
        }

        /// <summary>
        /// Scans the list with a fixed tolerance of 0.0001 in model units and stops at the first
        /// match. An empty list gives false.
        /// </summary>
        public static bool IsInListOfPoints(this XYZ p, List<XYZ> points)
        {
            foreach (XYZ loopPoint in points)
            {
                if (loopPoint.DistanceTo(p) < 0.0001)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Finds the first connector on another duct whose origin lies strictly within radius of
        /// the given connector's origin. Ducts are scanned in enumeration order, so when several
        /// qualify the earliest duct wins. Returns null if nothing matches or if an exception was
        /// logged.
        /// </summary>
        public static Connector GetConnector(Connector connector, IEnumerable<Duct> ducts, double radius)
        {
            try
            {
                var connectorElementId = connector.Owner?.Id.IntegerValue ?? 0; //если коннектор не проносится, то владелец null
                foreach (Duct duct in ducts)
                {
                    // Skipping the duct that owns the connector keeps the connector from matching
                    // itself at distance zero.
                    if (connectorElementId != duct.Id.IntegerValue)
                        foreach (Connector ductConnector in duct.ConnectorManager.Connectors)
                        {
                            if (connector.Origin.DistanceTo(ductConnector.Origin) < radius)
                                return ductConnector;
                        }
                }
            }
            catch (Exception exception)
            {
                AppMain.LoggerShow(exception.ToString());
            }
            return null;
        }
        /// <summary>
        /// Runs the same search as GetConnector but collects every match instead of stopping at the
        /// first. If an exception occurs, the matches gathered so far are still returned.
        /// </summary>
        public static List<Connector> GetConnectors(Connector connector, IEnumerable<Duct> ducts, double radius)
        {
            List<Connector> connectors = new List<Connector>();
            try
            {
                var connectorElementId = connector.Owner?.Id.IntegerValue ?? 0; //если коннектор не проносится, то владелец null
                foreach (Duct duct in ducts)
                {
                    if (connectorElementId != duct.Id.IntegerValue)
                        foreach (Connector ductConnector in duct.ConnectorManager.Connectors)
                        {
                            if (connector.Origin.DistanceTo(ductConnector.Origin) < radius)
                                connectors.Add(ductConnector);
                        }
                }
            }
            catch (Exception exception)
            {
                AppMain.LoggerShow(exception.ToString());
            }
            return connectors;
        }


        /// <summary>
        /// Collects the family instances joined to any connected connector of the duct, passing
        /// over instances with exactly two opposite-facing connectors. An instance is added once
        /// for each matching connector pair, so the result can list the same fitting more than
        /// once. GetDistinctFamilyInstanes removes such repeats by Id.
        /// </summary>
        public static IEnumerable<FamilyInstance> GetConnectedFitting(Duct duct, IEnumerable<FamilyInstance> familyInstances)
        {
            List<FamilyInstance> connectedFittings = new List<FamilyInstance>();

            foreach (Connector ductConnector in duct.ConnectorManager.Connectors)
                if (ductConnector.IsConnected)
                    foreach (FamilyInstance familyInstance in familyInstances)
                    {
                        // Instances without an MEP model or connector manager give null here and
                        // are skipped.
                        var connectors = familyInstance.MEPModel?.ConnectorManager?.Connectors;

                        if (connectors != null)
                        {
                            // The connectors are copied into a list because the connector set has
                            // no indexer, and the test below needs elements [0] and [1].
                            List<Connector> fittingsConnectors = new List<Connector>();
                            foreach (Connector connector in connectors)
                            {
                                fittingsConnectors.Add(connector);
                            }

                            // The instance is excluded when its two connectors have local Z axes
                            // pointing in opposite directions, within IsAlmostEqualTo tolerance.
                            // Two-connector instances at any other angle are kept, as are
                            // instances with three or more connectors.
                            if (fittingsConnectors.Count == 2 && fittingsConnectors[0].CoordinateSystem.BasisZ.IsAlmostEqualTo(-fittingsConnectors[1].CoordinateSystem.BasisZ))
                                continue;

                            foreach (Connector fittingConnector in connectors)
                            {
                                if (fittingConnector.IsConnected)
                                    if (fittingConnector.IsConnectedTo(ductConnector))
                                        connectedFittings.Add(familyInstance);
                            }
                        }
                    }

            return connectedFittings;
        }
        /// <summary>
        /// Walks every connected connector of every fitting, finds the duct in allDucts joined to
        /// it, and returns those ducts without repeats. If the fittings came from
        /// GetConnectedFitting, the starting duct is among the results when it is in allDucts,
        /// because its own connector is joined to the fitting.
        /// </summary>
        public static IEnumerable<Duct> GetConnectedDucts(IEnumerable<FamilyInstance> connectedFittings, IEnumerable<Duct> allDucts)
        {
            // A null fitting sequence gives an empty sequence, never null.
            if (connectedFittings is null) return Enumerable.Empty<Duct>();
            List<Duct> connectedDucts = new List<Duct>();
            foreach (FamilyInstance fittingFamilyInstance in connectedFittings)
            {
                if (fittingFamilyInstance.MEPModel != null && fittingFamilyInstance.MEPModel.ConnectorManager != null)
                    foreach (Connector connector in fittingFamilyInstance.MEPModel.ConnectorManager.Connectors)
                    {
                        if (connector.IsConnected)
                        {
                            Duct duct = GetDuct(connector, allDucts);
                            if (duct != null)
                                connectedDucts.Add(duct);
                        }
                    }
            }
            return DistinctDucts(connectedDucts);
        }
        /// <summary>
        /// Removes repeats by Id.IntegerValue, keeping the first occurrence and the input order.
        /// Each item is checked against the kept list, so the cost grows with the square of the
        /// count.
        /// </summary>
        private static IEnumerable<Duct> DistinctDucts(IEnumerable<Duct> elements)
        {
            bool isElementInList(Duct inputElement, IEnumerable<Duct> inputList)
            {
                foreach (Duct el in inputList)
                {
                    if (el != null)
                        if (el.Id.IntegerValue == inputElement.Id.IntegerValue)
                            return true;
                }
                return false;
            }
            
            if (elements is null) return Enumerable.Empty<Duct>();
            List<Duct> newElements = new List<Duct>();
            foreach (Duct el in elements)
            {
                if (!isElementInList(el, newElements))
                    newElements.Add(el);
            }
            return newElements;
        }
        /// <summary>
        /// Applies the same first-occurrence, order-keeping Id filter as DistinctDucts, but to
        /// family instances. A null input gives an empty sequence.
        /// </summary>
        public static IEnumerable<FamilyInstance> GetDistinctFamilyInstanes(IEnumerable<FamilyInstance> elements)
        {
            bool isElementInList(FamilyInstance inputElement, IEnumerable<FamilyInstance> inputList)
            {
                foreach (var el in inputList)
                {
                    if (el != null)
                        if (el.Id.IntegerValue == inputElement.Id.IntegerValue)
                            return true;
                }
                return false;
            }

            if (elements is null) return Enumerable.Empty<FamilyInstance>();
            List<FamilyInstance> newElements = new List<FamilyInstance>();
            foreach (var el in elements)
            {
                if (!isElementInList(el, newElements))
                    newElements.Add(el);
            }
            return newElements;
        }
        /// <summary>
        /// Returns the first duct in allDucts that owns a connector joined to fittingConnector, or
        /// null if there is none. It returns only the duct, not which of its connectors matched.
        /// </summary>
        private static Duct GetDuct(Connector fittingConnector, IEnumerable<Duct> allDucts)
        {
            foreach (Duct duct in allDucts)
            {
                var connectors = duct.ConnectorManager;
                if (connectors != null)
                    foreach (Connector ductConnector in connectors.Connectors)
                    {
                        if (ductConnector.IsConnected)
                            if (ductConnector.IsConnectedTo(fittingConnector))
                                return duct;
                    }
            }
            return null;
        }

        /// <summary>
        /// Samples points along a line. When no exception occurs, the result holds the two end
        /// points. When step is non-zero, it also holds interior points spaced step apart, starting
        /// 20 mm in from the start. Step is measured in the same units as the line length.
        /// </summary>
        public static XYZ[] GetPoints(Line line, double step)
        {
            List<XYZ> result = new List<XYZ>();
            // A zero step means no spacing, so only the start and end points are returned.
            if (step == 0)
            {
                try
                {
                    var length = line.Length;

                    result.Add(line.Evaluate(0, true));
                    result.Add(line.Evaluate(1, true));
                }
                catch (Exception exception)
                {
                    AppMain.LoggerShow(exception.ToString());
                }
            }
            else
            {
                try
                {
                    var length = line.Length;
                    // Interior count is how many whole steps fit after the 20 mm start offset and 4
                    // mm at the end. For example, a 10 ft line with a 1 ft step gives trunc((10 −
                    // 0.079) / 1) = 9.
                    int count = (int)Math.Truncate((length - DoubleIntExtension.MMIntoFeet(20) - DoubleIntExtension.MMIntoFeet(4)) / step);

                    // When no whole step fits (count zero or negative, as with a short line or a
                    // step longer than the line), the branch below returns only the two ends.
                    if (count > 0)
                    {
                        result.Add(line.Evaluate(0, true));
                        for (int i = 0; i < count; i++)
                            result.Add(line.Evaluate((DoubleIntExtension.MMIntoFeet(20) + step * (i + 1)) / length, true));
                        result.Add(line.Evaluate(1, true));
                    }
                    else
                    {
                        result.Add(line.Evaluate(0, true));
                        result.Add(line.Evaluate(1, true));
                    }
                }
                catch (Exception exception)
                {
                    // On failure the points added so far are still returned, so the array can hold
                    // fewer than two points.
                    AppMain.LoggerShow(exception.ToString());
                }
            }
            return result.ToArray();
        }
        /// <summary>
        /// Splits a curve where it crosses two sets of lines. Returns the start point, every
        /// crossing and the end point, ordered by straight-line distance from the start. Ordering
        /// uses chord distance, not position along the curve. It matches curve order only while
        /// distance from the start keeps growing along the curve, as on a straight segment. When
        /// more than three points result, the second is dropped if it lies within Minimum of the
        /// first, and the second-to-last if it lies within Minimum of the last.
        /// </summary>
        public static List<XYZ> GetPointsFromCurveDividedByLines(Curve curve, List<Line> vertLines, List<Line> horLines)
        {
            List<XYZ> points = new List<XYZ>();
            points.Add(curve.GetEndPoint(0));
            foreach (Line vertLine in vertLines)
            {
                // Any result other than Disjoint is accepted. The null and size checks skip any
                // outcome that carries no points.
                if (curve.Intersect(vertLine, out IntersectionResultArray intersectionResults) != SetComparisonResult.Disjoint)
                    if (intersectionResults!=null && intersectionResults.Size > 0)
                        foreach (IntersectionResult intersectionResult in intersectionResults)
                        {
                            points.Add(intersectionResult.XYZPoint);
                        }
            }

            foreach (Line horLine in horLines)
            {
                if (curve.Intersect(horLine, out IntersectionResultArray intersectionResults) != SetComparisonResult.Disjoint)
                    if (intersectionResults != null && intersectionResults.Size > 0)
                        foreach (IntersectionResult intersectionResult in intersectionResults)
                        {
                            points.Add(intersectionResult.XYZPoint);
                        }
            }

            points.Add(curve.GetEndPoint(1));

            List<XYZ_DistanceFromFirst> XYZ_DistancesFromFirst = new List<XYZ_DistanceFromFirst>();
            foreach (var point in points)
            {
                // points.First() is the curve start, which was added before any crossing, so each
                // distance is measured from the start. A crossing that lands on the start point
                // gets distance zero and sorts beside it.
                XYZ_DistanceFromFirst xYZ_DistanceFromFirst = new XYZ_DistanceFromFirst() { Point = point, DistanceToFirst = point.DistanceTo(points.First()) };
                XYZ_DistancesFromFirst.Add(xYZ_DistanceFromFirst);
            }

            // OrderBy is stable, so points at equal distance keep their collection order: start,
            // vertical-line hits, horizontal-line hits, end.
            var xyzll = XYZ_DistancesFromFirst.OrderBy(p => p.DistanceToFirst).ToList();

            bool first = true;
            bool last = true;
            // Trimming applies only with four or more points, so a curve with at most one crossing
            // keeps everything. Take a straight curve with points at 0, 0.5, 3, 6 and 6.2 ft, and
            // Minimum at 490 mm, about 1.61 ft. The point at 0.5 lies 0.5 ft from the start and
            // the point at 6 lies 0.2 ft from the end, so both are dropped, leaving 0, 3 and 6.2.
            if (xyzll.Count > 3)
            {
                if (xyzll[0].Point.DistanceTo(xyzll[1].Point) < Minimum)
                    first = false;

                if (xyzll[xyzll.Count - 1].Point.DistanceTo(xyzll[xyzll.Count - 2].Point) < Minimum)
                    last = false;
            }
            points = new List<XYZ>();
            for (int i = 0; i < xyzll.Count; i++)
            {
                if (xyzll.Count > 3)
                {
                    // Index 1 is kept unless first is false, and index Count-2 unless last is
                    // false. The two ends are always kept. With exactly four points both middle
                    // points can be dropped, leaving just the two ends.
                    if ((i != 1 || first) && (i != xyzll.Count - 1 - 1 || last))
                        points.Add(xyzll[i].Point); //проносим промежуточные точки кроме второй и предпоследней
                }
                else
                    points.Add(xyzll[i].Point); //или обычную проносим

            }

            return points; //Список Points содержит все точки, где кривая пересекает линии
        }
        /// <summary>
        /// Does the same split, sort and trim as GetPointsFromCurveDividedByLines, and also reports
        /// chords. When a line from vertLines meets the curve in exactly two points, the segment
        /// between them goes to horizontalLines; a horLines line meeting it twice likewise adds to
        /// verticalLines. A line meeting the curve once or more than twice adds points but no
        /// segment. Nothing is caught here, so a failing Intersect or Line.CreateBound reaches the
        /// caller.
        /// </summary>
        public static List<XYZ> GetPointsFromCurveDividedByLines2(Curve curve, List<Line> vertLines, List<Line> horLines, out List<Line> horizontalLines, out List<Line> verticalLines)
        {
            List<XYZ> points = new List<XYZ>();
            points.Add(curve.GetEndPoint(0));
            // Both outputs are created before any work, so they are empty, non-null lists even
            // when no line produces a chord.
            horizontalLines = new List<Line>();
            verticalLines = new List<Line>();
            foreach (Line vertLine in vertLines)
            {
                if (curve.Intersect(vertLine, out IntersectionResultArray intersectionResults) != SetComparisonResult.Disjoint)
                {
                    if (intersectionResults != null && intersectionResults.Size > 0)
                        foreach (IntersectionResult intersectionResult in intersectionResults)
                        {
                            points.Add(intersectionResult.XYZPoint);
                        }

                    if (intersectionResults != null && intersectionResults.Size == 2)
                    {
                        List<XYZ> pointsL = new List<XYZ>();
                        foreach (IntersectionResult intersectionResult in intersectionResults)
                        {
                            pointsL.Add(intersectionResult.XYZPoint);
                        }
                        // The chord runs between the two hits in the order the intersection array
                        // reports them.
                        horizontalLines.Add(Line.CreateBound(pointsL[0], pointsL[1]));
                    }
                }
            }

            foreach (Line horLine in horLines)
            {
                if (curve.Intersect(horLine, out IntersectionResultArray intersectionResults) != SetComparisonResult.Disjoint)
                {
                    if (intersectionResults != null && intersectionResults.Size > 0)
                        foreach (IntersectionResult intersectionResult in intersectionResults)
                        {
                            points.Add(intersectionResult.XYZPoint);
                        }

                    if (intersectionResults != null && intersectionResults.Size == 2)
                    {
                        List<XYZ> pointsL = new List<XYZ>();
                        foreach (IntersectionResult intersectionResult in intersectionResults)
                        {
                            pointsL.Add(intersectionResult.XYZPoint);
                        }
                        verticalLines.Add(Line.CreateBound(pointsL[0], pointsL[1]));
                    }
                }
            }

            points.Add(curve.GetEndPoint(1));

            List<XYZ_DistanceFromFirst> XYZ_DistancesFromFirst = new List<XYZ_DistanceFromFirst>();
            foreach (var point in points)
            {
                XYZ_DistanceFromFirst xYZ_DistanceFromFirst = new XYZ_DistanceFromFirst() { Point = point, DistanceToFirst = point.DistanceTo(points.First()) };
                XYZ_DistancesFromFirst.Add(xYZ_DistanceFromFirst);
            }

            var xyzll = XYZ_DistancesFromFirst.OrderBy(p => p.DistanceToFirst).ToList();

            bool first = true;
            bool last = true;
            // The trimming rule and the shared Minimum threshold are the same as in
            // GetPointsFromCurveDividedByLines, and the chords above are not affected by it.
            if (xyzll.Count > 3)
            {
                if (xyzll[0].Point.DistanceTo(xyzll[1].Point) < Minimum)
                    first = false;

                if (xyzll[xyzll.Count - 1].Point.DistanceTo(xyzll[xyzll.Count - 2].Point) < Minimum)
                    last = false;
            }
            points = new List<XYZ>();
            for (int i = 0; i < xyzll.Count; i++)
            {
                if (xyzll.Count > 3)
                {
                    if ((i != 1 || first) && (i != xyzll.Count - 1 - 1 || last))
                        points.Add(xyzll[i].Point); //проносим промежуточные точки кроме второй и предпоследней
                }
                else
                    points.Add(xyzll[i].Point); //или обычную проносим

            }
            return points; //Список Points содержит все точки, где кривая пересекает линии
        }
        /// <summary>
        /// Returns the first point in the list that is more than 0.0001 away from point but has the
        /// same X within 0.0001, so it lies in the plane X = point.X. Points differing only in Z
        /// also qualify. Returns null when there is no such point, or when an exception was logged
        /// (for instance, on a null list).
        /// </summary>
        public static XYZ GetSecondPointOnX(this XYZ point, List<XYZ> list)
        {
            try
            {
                foreach (XYZ pp in list)
                {
                    if (pp.DistanceTo(point) > 0.0001 && Math.Abs(pp.X - point.X) < 0.0001)
                        return pp;
                }
            }
            catch (Exception exception)
            {
                AppMain.LoggerShow(exception.ToString());
            }

            return null;
        }
        /// <summary>
        /// Mirrors GetSecondPointOnX using Y. Returns the first other point in the plane Y =
        /// point.Y, or null.
        /// </summary>
        public static XYZ GetSecondPointOnY(this XYZ point, List<XYZ> list)
        {
            try
            {
                foreach (XYZ pp in list)
                {
                    if (pp.DistanceTo(point) > 0.0001 && Math.Abs(pp.Y - point.Y) < 0.0001)
                        return pp;
                }
            }
            catch (Exception exception)
            {
                AppMain.LoggerShow(exception.ToString());
            }

            return null;
        }

        /// <summary>
        /// For each line in lines, builds segments whose ends are points where the line crosses a
        /// loop curve exactly at an end of a duct's straight centerline lowered by height. The
        /// matching crossings are sorted by distance from the line start and trimmed by the Minimum
        /// rule. Consecutive pairs 0–1, 2–3 and 4–5 then become segments. A line whose kept points
        /// number other than 2, 4 or 6 yields no segment.
        /// </summary>
        public static List<Line> GetNetLines(IList<CurveLoop> cLoops, List<Line> lines, List<Duct> boundaryDucts, double height)
        {
            List<Line> lineList = new List<Line>();


            List<XYZ> pointsCLoops = new List<XYZ>();
            foreach (var item in boundaryDucts)
            {
                // Ducts without a curve location, or whose curve is not a Line, contribute no
                // endpoints.
                if (item.Location is LocationCurve locationCurve)
                {
                    if (locationCurve.Curve is Line ductLine && ductLine != null)
                    {
                        // Z is lowered by height, so matches are found against the duct ends moved
                        // down by that amount. With height 0 the ends are used as they are.
                        pointsCLoops.Add(new XYZ(ductLine.GetEndPoint(0).X, ductLine.GetEndPoint(0).Y, ductLine.GetEndPoint(0).Z - height));
                        pointsCLoops.Add(new XYZ(ductLine.GetEndPoint(1).X, ductLine.GetEndPoint(1).Y, ductLine.GetEndPoint(1).Z - height));
                    }
                }
            }


            foreach (Line line in lines)
            {
                List<XYZ> points = new List<XYZ>();

                foreach (CurveLoop cLoop in cLoops)
                    foreach (Curve curve in cLoop)
                    {
                        if (curve.Intersect(line, out IntersectionResultArray intersectionResults) != SetComparisonResult.Disjoint)
                            if (intersectionResults != null)
                                if (intersectionResults.Size > 0)
                                    foreach (IntersectionResult intersectionResult in intersectionResults)
                                    {
                                        foreach (var point in pointsCLoops)
                                        {
                                            // A crossing counts only if it is within 0.00001 of a
                                            // lowered duct end. The break stops one crossing from
                                            // being added twice when two ends coincide. A crossing
                                            // reported by two adjacent loop curves that meet at
                                            // that point is still added once for each curve.
                                            if ((point.DistanceTo(intersectionResult.XYZPoint)) < 0.00001)
                                            {
                                                points.Add(intersectionResult.XYZPoint);
                                                break;
                                            }
                                        }
                                        
                                    }
                    }

                List<XYZ_DistanceFromFirst> XYZ_DistancesFromFirst = new List<XYZ_DistanceFromFirst>();
                foreach (var point in points)
                {
                    // Distances here are measured from the line's own start, unlike the
                    // curve-splitting methods, which measure from the first collected point.
                    XYZ_DistanceFromFirst xYZ_DistanceFromFirst = new XYZ_DistanceFromFirst() { Point = point, DistanceToFirst = point.DistanceTo(line.GetEndPoint(0)) };
                    XYZ_DistancesFromFirst.Add(xYZ_DistanceFromFirst);
                }

                var xyzll = XYZ_DistancesFromFirst.OrderBy(p => p.DistanceToFirst).ToList();

                bool first = true;
                bool last = true;
                if (xyzll.Count > 3)
                {
                    if (xyzll[0].Point.DistanceTo(xyzll[1].Point) < Minimum)
                        first = false;

                    if (xyzll[xyzll.Count - 1].Point.DistanceTo(xyzll[xyzll.Count - 2].Point) < Minimum)
                        last = false;
                }
                points = new List<XYZ>();
                for (int i = 0; i < xyzll.Count; i++)
                {
                    if (xyzll.Count > 3)
                    {
                        if ((i != 1 || first) && (i != xyzll.Count - 1 - 1 || last))
                            points.Add(xyzll[i].Point); //проносим промежуточные точки кроме второй и предпоследней
                    }
                    else
                        points.Add(xyzll[i].Point); //или обычную проносим

                }
                // A pair becomes a segment only when it is longer than 40 mm. Kept points at 0, 2,
                // 4 and 6 ft are not trimmed, because each end gap exceeds Minimum, and they give
                // segments 0–2 and 4–6; the 2–4 gap is not used. Three kept points give no segment
                // at all.
                if (points.Count == 2)
                {
                    if (points[0].DistanceTo(points[1]) > DoubleIntExtension.MMIntoFeet(40))
                        lineList.Add(Line.CreateBound(points[0], points[1]));
                }
                if (points.Count == 4)
                {
                    if (points[0].DistanceTo(points[1]) > DoubleIntExtension.MMIntoFeet(40))
                        lineList.Add(Line.CreateBound(points[0], points[1]));
                    if (points[2].DistanceTo(points[3]) > DoubleIntExtension.MMIntoFeet(40))
                        lineList.Add(Line.CreateBound(points[2], points[3]));
                }
                if (points.Count == 6)
                {
                    if (points[0].DistanceTo(points[1]) > DoubleIntExtension.MMIntoFeet(40))
                        lineList.Add(Line.CreateBound(points[0], points[1]));
                    if (points[2].DistanceTo(points[3]) > DoubleIntExtension.MMIntoFeet(40))
                        lineList.Add(Line.CreateBound(points[2], points[3]));
                    if (points[4].DistanceTo(points[5]) > DoubleIntExtension.MMIntoFeet(40))
                        lineList.Add(Line.CreateBound(points[4], points[5]));
                }
            }
            return lineList;
        }
        /// <summary>
        /// Overload of the duct version that takes curves directly. Only Line items supply
        /// endpoints, which are lowered by height. The crossing filter, sorting, Minimum trimming
        /// and pairing into segments longer than 40 mm are the same.
        /// </summary>
        public static List<Line> GetNetLines(IList<CurveLoop> cLoops, List<Line> lines, List<Curve> boundaryCurves, double height)
        {
            List<Line> lineList = new List<Line>();
            List<XYZ> pointsCLoops = new List<XYZ>();
            foreach (var item in boundaryCurves)
            {
                if (item is Line ductLine && ductLine != null)
                {
                    pointsCLoops.Add(new XYZ(ductLine.GetEndPoint(0).X, ductLine.GetEndPoint(0).Y, ductLine.GetEndPoint(0).Z - height));
                    pointsCLoops.Add(new XYZ(ductLine.GetEndPoint(1).X, ductLine.GetEndPoint(1).Y, ductLine.GetEndPoint(1).Z - height));
                }
            }

            foreach (Line line in lines)
            {
                List<XYZ> points = new List<XYZ>();

                foreach (CurveLoop cLoop in cLoops)
                    foreach (Curve curve in cLoop)
                    {
                        if (curve.Intersect(line, out IntersectionResultArray intersectionResults) != SetComparisonResult.Disjoint)
                            if (intersectionResults != null)
                                if (intersectionResults.Size > 0)
                                    foreach (IntersectionResult intersectionResult in intersectionResults)
                                    {
                                        foreach (var point in pointsCLoops)
                                        {
                                            if ((point.DistanceTo(intersectionResult.XYZPoint)) < 0.00001)
                                            {
                                                points.Add(intersectionResult.XYZPoint);
                                                break;
                                            }
                                        }
                                    }
                    }

                List<XYZ_DistanceFromFirst> XYZ_DistancesFromFirst = new List<XYZ_DistanceFromFirst>();
                foreach (var point in points)
                {
                    XYZ_DistanceFromFirst xYZ_DistanceFromFirst = new XYZ_DistanceFromFirst() { Point = point, DistanceToFirst = point.DistanceTo(line.GetEndPoint(0)) };
                    XYZ_DistancesFromFirst.Add(xYZ_DistanceFromFirst);
                }

                var xyzll = XYZ_DistancesFromFirst.OrderBy(p => p.DistanceToFirst).ToList();

                bool first = true;
                bool last = true;
                if (xyzll.Count > 3)
                {
                    if (xyzll[0].Point.DistanceTo(xyzll[1].Point) < Minimum)
                        first = false;

                    if (xyzll[xyzll.Count - 1].Point.DistanceTo(xyzll[xyzll.Count - 2].Point) < Minimum)
                        last = false;
                }
                points = new List<XYZ>();
                for (int i = 0; i < xyzll.Count; i++)
                {
                    if (xyzll.Count > 3)
                    {
                        if ((i != 1 || first) && (i != xyzll.Count - 1 - 1 || last))
                            points.Add(xyzll[i].Point); //проносим промежуточные точки кроме второй и предпоследней
                    }
                    else
                        points.Add(xyzll[i].Point); //или обычную проносим

                }
                if (points.Count == 2)
                {
                    if (points[0].DistanceTo(points[1]) > DoubleIntExtension.MMIntoFeet(40))
                        lineList.Add(Line.CreateBound(points[0], points[1]));
                }
                if (points.Count == 4)
                {
                    if (points[0].DistanceTo(points[1]) > DoubleIntExtension.MMIntoFeet(40))
                        lineList.Add(Line.CreateBound(points[0], points[1]));
                    if (points[2].DistanceTo(points[3]) > DoubleIntExtension.MMIntoFeet(40))
                        lineList.Add(Line.CreateBound(points[2], points[3]));
                }
                if (points.Count == 6)
                {
                    if (points[0].DistanceTo(points[1]) > DoubleIntExtension.MMIntoFeet(40))
                        lineList.Add(Line.CreateBound(points[0], points[1]));
                    if (points[2].DistanceTo(points[3]) > DoubleIntExtension.MMIntoFeet(40))
                        lineList.Add(Line.CreateBound(points[2], points[3]));
                    if (points[4].DistanceTo(points[5]) > DoubleIntExtension.MMIntoFeet(40))
                        lineList.Add(Line.CreateBound(points[4], points[5]));
                }
            }

            return lineList;
        }

        /// <summary>
        /// Maps a support family's name to a direction vector. The first eight listed names give
        /// the zero vector. A null symbol, every other listed name and any unlisted name give the
        /// up vector (0, 0, 1). Each name is AppMain.Os plus a fixed suffix, compared with ordinal,
        /// case-sensitive equality, so every character must match, including whether a letter is
        /// Latin or Cyrillic. GetRotationPoint multiplies this vector by GetShift, so a zero vector
        /// cancels any shift.
        /// </summary>
        public static XYZ GetShiftDirection(this FamilySymbol symbol) //направление смещения
        {
            if (symbol == null)
                return new XYZ(0, 0, 1);
            // FamilyName is compared exactly as returned. A name differing only in spacing or case
            // falls through to the default.
            string name = symbol.FamilyName;
            if (name.Equals(AppMain.Os + "_Держатель для круглых проводников с дюбелем L-250"))
                return new XYZ(0, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель для круглых проводников с дюбелем L-160"))
                return new XYZ(0, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель для круглых проводников с дюбелем L-120"))
                return new XYZ(0, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель для круглых проводников с дюбелем L-100"))
                return new XYZ(0, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель для круглых проводников с подложкой"))
                return new XYZ(0, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый для круглых проводников 8 мм"))
                return new XYZ(0, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель KЛИК для круглых проводников"))
                return new XYZ(0, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель для круглых проводников"))
                return new XYZ(0, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель высокий с пластиковым основанием заполненным бетоном для круглых проводников"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый H-60 с бетоном для круглых проводников"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый H-65 с бетоном для круглых проводников"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый с бетоном для круглых проводников"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель КЛИК круглого проводника на пластине под черепицу"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель круглого проводника на гибкой пластине под черепицу"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель круглого проводника на пластине"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый круглого проводника на пластине"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель KЛИК круглого проводника на пластине"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель KЛИК круглого проводника под черепицу"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый круглого проводника под черепицу"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель круглого проводника на пластине под черепицу"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель универсальный на кровлю"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый круглого проводника на пластине под черепицу"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель фальцевый_ромбовый"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель фальцевый на кровлю"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель скоба KЛИК на кровлю"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель скоба на кровлю"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель универсальный с зажимом на кровлю"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель универсальный на угловой конёк для прутка"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель на угловой конёк"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель KЛИК на угловой конёк"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый на угловой конёк"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель универсальный для круглого проводника на круглый конёк"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель на круглый конёк"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель KЛИК на круглый конёк"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый на круглый конёк"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель на кровлю приклеиваемый"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель круглого проводника коньковый диаметром 8 для черепицы на пружине"))
                return new XYZ(0, 0, 1);
            return new XYZ(0, 0, 1);
        }
        /// <summary>
        /// Maps the same family names to a unit axis vector, compared the same way as in
        /// GetShiftDirection. The first eight names give Z and five names give Y. A null symbol,
        /// every other listed name and any unlisted name give X. This list has one name at the end
        /// that GetShiftDirection does not have.
        /// </summary>
        public static XYZ GetConductorDirection(this FamilySymbol symbol) //направление проводника
        {
            if (symbol == null)
                return new XYZ(1, 0, 0);
            string name = symbol.FamilyName;
            if (name.Equals(AppMain.Os + "_Держатель для круглых проводников с дюбелем L-250"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель для круглых проводников с дюбелем L-160"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель для круглых проводников с дюбелем L-120"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель для круглых проводников с дюбелем L-100"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель для круглых проводников с подложкой"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый для круглых проводников 8 мм"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель KЛИК для круглых проводников"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель для круглых проводников"))
                return new XYZ(0, 0, 1);
            if (name.Equals(AppMain.Os + "_Держатель высокий с пластиковым основанием заполненным бетоном для круглых проводников"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый H-60 с бетоном для круглых проводников"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый H-65 с бетоном для круглых проводников"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый с бетоном для круглых проводников"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель КЛИК круглого проводника на пластине под черепицу"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель круглого проводника на гибкой пластине под черепицу"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель круглого проводника на пластине"))
                return new XYZ(0, 1, 0);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый круглого проводника на пластине"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель KЛИК круглого проводника на пластине"))
                return new XYZ(0, 1, 0);
            if (name.Equals(AppMain.Os + "_Держатель KЛИК круглого проводника под черепицу"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый круглого проводника под черепицу"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель круглого проводника на пластине под черепицу"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель универсальный на кровлю"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый круглого проводника на пластине под черепицу"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель фальцевый_ромбовый"))
                return new XYZ(0, 1, 0);
            if (name.Equals(AppMain.Os + "_Держатель фальцевый на кровлю"))
                return new XYZ(0, 1, 0);
            if (name.Equals(AppMain.Os + "_Держатель скоба KЛИК на кровлю"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель скоба на кровлю"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель универсальный с зажимом на кровлю"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель универсальный на угловой конёк для прутка"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель на угловой конёк"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель KЛИК на угловой конёк"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый на угловой конёк"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель универсальный для круглого проводника на круглый конёк"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель на круглый конёк"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель KЛИК на круглый конёк"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель пластиковый на круглый конёк"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель на кровлю приклеиваемый"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель круглого проводника коньковый диаметром 8 для черепицы на пружине"))
                return new XYZ(1, 0, 0);
            if (name.Equals(AppMain.Os + "_Держатель_для_токоотвода_HVI_с_бетоном"))
                return new XYZ(0, 1, 0);
            return new XYZ(1, 0, 0);
        }




        /// <summary>
        /// Returns the plan angle of the instance's X axis, measured counterclockwise from global
        /// X, in the range [0, 2π). The axis is flattened to XY and normalized. Exact axis
        /// directions are caught first with a 0.0001 tolerance. Any other direction is measured
        /// from the axis that starts its quadrant. For example, (−0.5, 0.866) is 30° from +Y,
        /// giving 90° + 30° = 120°, and (0.866, −0.5) is 60° from −Y, giving 270° + 60° = 330°.
        /// </summary>
        public static double GetXYRotationAngle(this FamilyInstance familyInstance)
        {
            XYZ basisX = familyInstance.GetTotalTransform().BasisX;
            basisX = new XYZ(basisX.X, basisX.Y, 0).Normalize();
            XYZ XXYZ = new XYZ(1, 0, 0);
            XYZ YXYZ = new XYZ(0, 1, 0);
            XYZ MinusXXYZ = new XYZ(-1, 0, 0);
            XYZ MinusYXYZ = new XYZ(0, -1, 0);

            // A flattened axis of near-zero length is given angle 0.
            if (basisX.DistanceTo(new XYZ(0, 0, 0)) < 0.0001)
                return 0;
            if (basisX.DistanceTo(XXYZ) < 0.0001)
                return 0;
            if (basisX.DistanceTo(YXYZ) < 0.0001)
                return Math.PI / 2;
            if (basisX.DistanceTo(MinusXXYZ) < 0.0001)
                return Math.PI;
            if (basisX.DistanceTo(MinusYXYZ) < 0.0001)
                return Math.PI * 3 / 2;

            if (basisX.Y > 0)
            {
                if (basisX.X > 0)
                    return basisX.AngleTo(XXYZ);
                if (basisX.X < 0)
                    return basisX.AngleTo(YXYZ) + Math.PI / 2;
            }
            else
            {
                if (basisX.X < 0)
                    return basisX.AngleTo(MinusXXYZ) + Math.PI;
                if (basisX.X > 0)
                    return basisX.AngleTo(MinusYXYZ) + Math.PI * 3 / 2;
            }
            return 0;
        }
        /// <summary>
        /// Reads the symbol's parameter named "Смещение основы от проводника" as a double in Revit
        /// internal units. A null symbol or a missing parameter gives 0.
        /// </summary>
        public static double GetShift(this FamilySymbol symbol)
        {
            if (symbol == null)
                return 0;
            return symbol.LookupParameter("Смещение основы от проводника")?.AsDouble() ?? 0;
        }
        /// <summary>
        /// Returns the location point moved by the family's shift. The vector from
        /// GetShiftDirection is scaled by GetShift, turned about global Z by GetXYRotationAngle,
        /// and added to the location. Instances not placed by a point get XYZ.Zero. With direction
        /// (0, 0, 1) the rotation leaves the vector unchanged, so a shift of 0.2 ft lifts the point
        /// 0.2 ft. For the eight zero-vector families the result is the location point itself.
        /// </summary>
        public static XYZ GetRotationPoint(this FamilyInstance instance)
        {
            if (!(instance.Location is LocationPoint location))
                return XYZ.Zero;

            Double radians = GetXYRotationAngle(instance);
            var shiftDirection = GetShiftDirection(instance.Symbol); //направляющая смещения
            double shift = GetShift(instance.Symbol);
            // Rotating about the origin turns only the offset vector. Adding location.Point
            // afterwards places that offset at the instance.
            Transform rotation = Transform.CreateRotationAtPoint(XYZ.BasisZ, radians, XYZ.Zero);
            return location.Point + rotation.OfPoint(shiftDirection * shift);
        }

        /// <summary>
        /// Trim threshold of 490 mm in internal units. The point-splitting and net-line methods
        /// read it to decide whether to drop the second and second-to-last points. It is public,
        /// static and settable, so a change affects every later call in the process.
        /// </summary>
        public static double Minimum { get; set; } = DoubleIntExtension.MMIntoFeet(490);
    }
}
