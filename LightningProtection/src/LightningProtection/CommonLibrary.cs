/*
 * Static helpers for a Revit add-in that work with ducts, fittings and family instances found by
 * family name. One group follows connections: GetConnectedFitting finds the fittings on a duct's
 * connected connectors, GetConnectedDucts maps fitting connectors back to ducts through GetDuct,
 * and the Contains and Distinct helpers remove repeats by element Id. A second group turns curves
 * into points or segments: GetPoints divides a line by a step, while the
 * GetPointsFromCurveDividedByLines and GetNetLines methods collect intersections, sort them by
 * distance and drop near-end points closer than the shared Minimum. A third group maps a family
 * name to a shift or conductor direction, and GetRotationPoint combines that direction with the
 * instance's plan rotation and a type parameter. Many methods catch exceptions, log them through
 * AppMain.LoggerShow and return null, an empty result or a partial one.
 */
using DelaunatorSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LightningProtection
{
    /// <summary>
    /// Holds only static members, so the one settable value, Minimum, is shared by every caller and
    /// read by all the point-trimming methods below.
    /// </summary>
    public static class CommonLibrary
    {
        /// <summary>
        /// Minimum distance
        /// </summary>
        public static double Minimum { get; set; } = DoubleIntExtension.MMIntoFeet(490);

        /// <summary>
        /// Returns true when both arguments are the same object, or when any chord from a sample
        /// point of boundaryCurveLoop to the midpoint of one of its curves intersects a curve of
        /// checkedCurveLoop. A null checked loop gives false. A null boundary loop throws inside
        /// the try, is logged and also gives false. The work grows with the square of the
        /// boundary's curve count times the size of the checked loop.
        /// </summary>
        public static bool IsInsideOfCurveLoop(this Autodesk.Revit.DB.CurveLoop checkedCurveLoop, Autodesk.Revit.DB.CurveLoop boundaryCurveLoop)
        {
            try
            {
                // This is a reference comparison, so two distinct CurveLoop objects with identical
                // geometry still go on to the sampling below; two nulls also return true here.
                if (checkedCurveLoop == boundaryCurveLoop) return true;
                if (checkedCurveLoop == null) return false;

                // Each boundary curve gives four samples: its start and the points at a quarter, a
                // half and three quarters of its normalized length. A loop of 4 curves therefore
                // gives 16 samples.
                var xyzs = new List<Autodesk.Revit.DB.XYZ>();
                foreach (var curv in boundaryCurveLoop)
                {
                    xyzs.Add(curv.GetEndPoint(0));
                    xyzs.Add(curv.Evaluate(0.25, true));
                    xyzs.Add(curv.Evaluate(0.5, true));
                    xyzs.Add(curv.Evaluate(0.75, true));
                }

                foreach (var xYZ in xyzs)
                {
                    foreach (var curv in boundaryCurveLoop)
                    {
                        // Every sample is paired with the midpoint of every boundary curve,
                        // including the curve the sample lies on.
                        var xYZ1 = curv.Evaluate(0.5, true);
                        // The 50 mm threshold skips pairs that coincide, such as a curve's 0.5
                        // sample and that same curve's midpoint. For those pairs Line.CreateBound
                        // would otherwise be asked for a line too short to build.
                        if (xYZ.DistanceTo(xYZ1) > DoubleIntExtension.MMIntoFeet(50))
                        {
                            var line1 = Autodesk.Revit.DB.Line.CreateBound(xYZ, xYZ1);

                            foreach (var curv2 in checkedCurveLoop)
                            {
                                // Curve.Intersect reports Overlap when the two curves share
                                // points. The first chord that touches any checked curve ends the
                                // whole search.
                                if (line1.Intersect(curv2, out var _) == Autodesk.Revit.DB.SetComparisonResult.Overlap)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                //Show exception message
                AppMain.LoggerShow(exception.ToString());
            }
            // Reached when no chord touched the checked loop, or after an exception has been
            // logged.
            return false;
        }

        /// <summary>
        /// Matches with a tolerance rather than exact equality. Returns true as soon as any listed
        /// point lies within 0.0001 ft of p; an empty list gives false and a null list throws.
        /// </summary>
        public static bool IsInListOfPoints(this Autodesk.Revit.DB.XYZ p, List<Autodesk.Revit.DB.XYZ> points)
        {
            foreach (var item in points)
            {
                if (item.DistanceTo(p) < 0.0001) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns Connectors from ducts that connected to points
        /// </summary>
        public static Autodesk.Revit.DB.Connector GetConnector(Autodesk.Revit.DB.Connector connector, IEnumerable<Autodesk.Revit.DB.Mechanical.Duct> ducts, double radius)
        {
            // Scans ducts in enumeration order, and within each duct its connector set, and
            // returns the first connector whose origin is strictly closer than radius. With
            // several candidates, the result therefore depends on the order of ducts. Null comes
            // back when nothing qualifies or when an exception is logged.
            try
            {
                // An ownerless connector yields 0, so no duct is skipped in that case. Otherwise
                // the duct that owns the connector is skipped, so it cannot match its own
                // connector.
                var id = connector.Owner?.Id.GetValue() ?? 0;               //Exclude ducts that are connected to the same Fitting

                foreach (var duct in ducts)
                {
                    if (id != duct.Id.GetValue())           //Exclude ducts that are connected to the same Fitting
                    {
                        var connectorManager = duct.ConnectorManager;
                        var connectors = connectorManager.Connectors;
                        foreach (Autodesk.Revit.DB.Connector con in connectors)
                        {
                            // The comparison is strict, so a connector exactly radius away is not
                            // returned, and a radius of 0 matches nothing.
                            if (connector.Origin.DistanceTo(con.Origin) < radius)
                            {
                                return con;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                //Show exception message
                AppMain.LoggerShow(exception.ToString());
            }
            // Null here means either no match or a logged exception; callers cannot tell the two
            // apart.
            return null;
        }

        /// <summary>
        /// Returns List of Connectors from ducts that connected to points
        /// </summary>
        public static List<Autodesk.Revit.DB.Connector> GetConnectors(Autodesk.Revit.DB.Connector connector, IEnumerable<Autodesk.Revit.DB.Mechanical.Duct> ducts, double radius)
        {
            // Same scan as GetConnector, but every match is collected. The list is created outside
            // the try, so an exception midway returns the connectors gathered so far, and no match
            // returns an empty list.
            var connectorList = new List<Autodesk.Revit.DB.Connector>();
            try
            {
                var id = connector.Owner?.Id.GetValue() ?? 0;               //Exclude ducts that are connected to the same Fitting

                foreach (var duct in ducts)
                {
                    if (id != duct.Id.GetValue())           //Exclude ducts that are connected to the same Fitting
                    {
                        var connectorManager = duct.ConnectorManager;
                        var connectors = connectorManager.Connectors;
                        foreach (Autodesk.Revit.DB.Connector con in connectors)
                        {
                            if (connector.Origin.DistanceTo(con.Origin) < radius)
                            {
                                connectorList.Add(con);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                //Show exception message
                AppMain.LoggerShow(exception.ToString());
            }
            // Connectors from several ducts can appear together, in duct order and then connector
            // order.
            return connectorList;
        }

        /// <summary>
        /// GetFittingByConnector
        /// </summary>
        public static IEnumerable<Autodesk.Revit.DB.FamilyInstance> GetConnectedFitting(Autodesk.Revit.DB.Mechanical.Duct duct, IEnumerable<Autodesk.Revit.DB.FamilyInstance> familyInstances)
        {
            // For each connected connector of the duct, every family instance is checked for a
            // connector connected to it. An instance is added once per matching connector pair, so
            // it can appear more than once; GetDistinctFamilyInstanes can remove the repeats.
            var returnedElements = new List<Autodesk.Revit.DB.FamilyInstance>();
            var connectorManager = duct.ConnectorManager;
            var connectors = connectorManager.Connectors;
            foreach (Autodesk.Revit.DB.Connector connector in connectors)
            {
                if (!connector.IsConnected) continue;                                           //Only connected
                foreach (var familyInstance in familyInstances)
                {
                    var mepModel = familyInstance.MEPModel;
                    // Instances without MEP data or connectors are skipped instead of stopping the
                    // scan.
                    if (mepModel is null) continue;
                    var connectorManager2 = mepModel.ConnectorManager;
                    if (connectorManager2 is null) continue;
                    var connectors2 = connectorManager2.Connectors;
                    if (connectors2 is null) continue;  
                    // The connectors are copied into a list so their count and directions can be
                    // read by index. The original set is enumerated again below for the connection
                    // test.
                    var cList = new List<Autodesk.Revit.DB.Connector>();
                    foreach (Autodesk.Revit.DB.Connector con2 in connectors2) cList.Add(con2);
                    // An instance with exactly two connectors whose Z directions are opposite,
                    // within IsAlmostEqualTo tolerance, is left out. Instances with any other
                    // connector count, or with two connectors not facing apart, are always tested.
                    if(cList.Count== 2)
                    {
                        //Если директирис коннекторов спина к спине
                        if (cList[0].CoordinateSystem.BasisZ.IsAlmostEqualTo((-cList[1].CoordinateSystem.BasisZ)))
                        {
                            continue;                                                   //Исключаем FamilyInstances у которых коннекторы спина к спине
                        }
                    }
                    foreach (Autodesk.Revit.DB.Connector con2 in connectors2)
                    {
                        if (!con2.IsConnected) continue;                                //Only connected
                        // IsConnectedTo requires an actual connection to this duct connector; a
                        // connector that merely sits at the same position does not count.
                        if (con2.IsConnectedTo(connector))
                        {
                            returnedElements.Add(familyInstance);
                        }
                    }
                }
            }
            // The order follows the duct's connectors first, then the order of familyInstances.
            return returnedElements;
        }
        public static IEnumerable<Autodesk.Revit.DB.Mechanical.Duct> GetConnectedDucts(IEnumerable<Autodesk.Revit.DB.FamilyInstance> connectedFittings, IEnumerable<Autodesk.Revit.DB.Mechanical.Duct> allDucts)
        {
            // A null input gives an empty sequence, as an empty list of fittings also does in the
            // end.
            if (connectedFittings is null) return Enumerable.Empty<Autodesk.Revit.DB.Mechanical.Duct>();

            var returnedElements = new List<Autodesk.Revit.DB.Mechanical.Duct>();
            // Each connected connector of each fitting is resolved to the first duct in allDucts
            // connected to it. As a result, the duct the fittings were found from is included too
            // whenever it is in allDucts.
            foreach (var fitting in connectedFittings)
            {
                if (fitting.MEPModel is not null)
                {
                    var connectionManager = fitting.MEPModel.ConnectorManager;
                    if (connectionManager is not null)
                    {
                        var connectors2 = connectionManager.Connectors;
                        foreach (Autodesk.Revit.DB.Connector con2 in connectors2)
                        {
                            if (!con2.IsConnected) continue;
                            // A fitting connector joined to something other than a duct in
                            // allDucts yields null and adds nothing.
                            var duct = GetDuct(con2, allDucts);
                            if (duct is not null)
                            {
                                returnedElements.Add(duct);
                            }
                        }
                    }
                }
            }
            // Repeats are removed by Id, keeping the first occurrence and the collection order.
            return DistinctDucts(returnedElements);
        }
        /// <summary>
        /// A linear search by Id value. Null entries in the list are skipped and an empty list
        /// gives false.
        /// </summary>
        internal static bool ContainsDuct(Autodesk.Revit.DB.Mechanical.Duct inputElement, IEnumerable<Autodesk.Revit.DB.Mechanical.Duct> inputList)
        {
            foreach (var menItem in inputList)
            {
                if (menItem != null)
                {
                    if (menItem.Id.GetValue() == inputElement.Id.GetValue())
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Each element is checked against those already kept, so the first occurrence survives in
        /// input order. The cost grows with the square of the count.
        /// </summary>
        private static IEnumerable<Autodesk.Revit.DB.Mechanical.Duct> DistinctDucts(IEnumerable<Autodesk.Revit.DB.Mechanical.Duct> elements)
        {
            if (elements is null) return Enumerable.Empty<Autodesk.Revit.DB.Mechanical.Duct>();

            var returnedElements = new List<Autodesk.Revit.DB.Mechanical.Duct>();
            foreach (var element in elements)
            {
                // The check runs against the growing result list, not the input, so only earlier
                // kept elements count as duplicates.
                if (ContainsDuct(element, returnedElements)) continue;
                returnedElements.Add(element);
            }
            return returnedElements;
        }
        internal static bool ContainsFamilyInstance(Autodesk.Revit.DB.FamilyInstance inputElement, IEnumerable<Autodesk.Revit.DB.FamilyInstance> inputList)
        {
            foreach (var menItem in inputList)
            {
                if (menItem != null)
                {
                    if (menItem.Id.GetValue() == inputElement.Id.GetValue())
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// The same first-occurrence de-duplication as DistinctDucts, but for family instances,
        /// such as the repeats GetConnectedFitting can return.
        /// </summary>
        public static IEnumerable<Autodesk.Revit.DB.FamilyInstance> GetDistinctFamilyInstanes(IEnumerable<Autodesk.Revit.DB.FamilyInstance> elements)
        {
            if (elements is null) return Enumerable.Empty<Autodesk.Revit.DB.FamilyInstance>();

            var returnedElements = new List<Autodesk.Revit.DB.FamilyInstance>();
            foreach (var element in elements)
            {
                if (ContainsFamilyInstance(element, returnedElements)) continue;
                returnedElements.Add(element);
            }
            return returnedElements;
        }

        /// <summary>
        /// Returns the first duct in allDucts that has a connected connector joined to the fitting
        /// connector, or null. Only one duct is reported even if several match.
        /// </summary>
        private static Autodesk.Revit.DB.Mechanical.Duct GetDuct(Autodesk.Revit.DB.Connector fittingConnector, IEnumerable<Autodesk.Revit.DB.Mechanical.Duct> allDucts)
        {
            // Ducts without a connector manager are passed over rather than ending the search.
            foreach (var ducts in allDucts)
            {
                var connectorManager = ducts.ConnectorManager;
                if (connectorManager is not null)
                {
                    var connectors = connectorManager.Connectors;
                    foreach (Autodesk.Revit.DB.Connector con2 in connectors)
                    {
                        if (!con2.IsConnected) continue;
                        if (con2.IsConnectedTo(fittingConnector))
                        {
                            return ducts;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A step of 0 returns the line's two endpoints; otherwise the method returns the start,
        /// evenly stepped inner points and the end. A step that leaves no room for an inner point
        /// also gives just the two endpoints: a step longer than the length less 24 mm, a negative
        /// step, or a line shorter than 24 mm. An exception is logged, and the points gathered so
        /// far, possibly none, are returned.
        /// </summary>
        public static Autodesk.Revit.DB.XYZ[] GetPoints(Autodesk.Revit.DB.Line line, double step)
        {
            var list = new List<Autodesk.Revit.DB.XYZ>();

            if (step == 0)
            {
                try
                {
                    var len = line.Length;
                    // Evaluate is called with normalized parameters, so 0 and 1 are the start and
                    // end whatever the length.
                    list.Add(line.Evaluate(0, true));
                    list.Add(line.Evaluate(1, true));
                }
                catch (Exception exception)
                {
                    //Show exception message
                    AppMain.LoggerShow(exception.ToString());
                }
            }
            else
            {
                try
                {
                    var len = line.Length;
                    // The count of inner points uses the length minus the 20 mm start offset and 4 mm
                    // at the end, divided by the step and truncated. Example: with a 10 ft line and
                    // a 3 ft step, (10 − 0.079) / 3 gives 3 inner points.
                    var intAmount = (int)Math.Truncate((len - DoubleIntExtension.MMIntoFeet(20) - DoubleIntExtension.MMIntoFeet(4)) / step);       //Количество точек
                    var rest = len - intAmount * step;
                    if (intAmount > 0)
                    {
                        list.Add(line.Evaluate(0, true));
                        for (int i = 0; i < intAmount; i++)
                        {
                            // Inner point i sits at 20 mm plus (i + 1) steps from the start,
                            // divided by the length to give a normalized parameter. The truncation
                            // above keeps the last inner point at least 4 mm before the end. With
                            // the 10 ft line and 3 ft step, the points fall about 3.07, 6.07 and
                            // 9.07 ft along.
                            list.Add(line.Evaluate((DoubleIntExtension.MMIntoFeet(20) + step * (i + 1)) / len, true));
                        }
                        // The end is added after the inner points, so the array runs in order from
                        // start to end.
                        list.Add(line.Evaluate(1, true));
                    }
                    else
                    {
                        list.Add(line.Evaluate(0, true));
                        list.Add(line.Evaluate(1, true));
                    }
                }
                catch (Exception exception)
                {
                    //Show exception message
                    AppMain.LoggerShow(exception.ToString());
                }
            }

            // The array holds at least two points unless an exception struck before the start was
            // added.
            return list.ToArray();
        }

        /// <summary>
        /// Collects the curve's start, every intersection with vertLines and then with horLines,
        /// and the curve's end. The points are then ordered by straight-line distance from the
        /// start. When more than three points result, the second is dropped if it lies closer than
        /// Minimum to the first, and the second-to-last is dropped likewise relative to the last;
        /// with three or fewer, all points are kept.
        /// </summary>
        public static List<Autodesk.Revit.DB.XYZ> GetPointsFromCurveDividedByLines(Autodesk.Revit.DB.Curve curve, List<Autodesk.Revit.DB.Line> vertLines, List<Autodesk.Revit.DB.Line> horLines)
        {
            var xYZList = new List<Autodesk.Revit.DB.XYZ>();

            // The start is added first because every distance below is measured from the first
            // element of this list.
            xYZList.Add(curve.GetEndPoint(0));
            foreach (var item in vertLines)
            {
                var res = curve.Intersect(item, out var ar);
                // A disjoint result, or one without an intersection array, adds nothing; any other
                // result adds every reported point.
                if (res == Autodesk.Revit.DB.SetComparisonResult.Disjoint) continue;
                if (ar is null) continue;
                if (ar.Size <= 0) continue;
                foreach (Autodesk.Revit.DB.IntersectionResult intersectionResult in ar)
                {
                    xYZList.Add(intersectionResult.XYZPoint);
                }
            }
            foreach (var item in horLines)
            {
                var res = curve.Intersect(item, out var ar);
                if (res == Autodesk.Revit.DB.SetComparisonResult.Disjoint) continue;
                if (ar is null) continue;
                if (ar.Size <= 0) continue;
                foreach (Autodesk.Revit.DB.IntersectionResult intersectionResult in ar)
                {
                    xYZList.Add(intersectionResult.XYZPoint);
                }
            }
            // The end goes in last, but sorting below decides its final place.
            xYZList.Add(curve.GetEndPoint(1));
            List<XYZ_DistanceFromFirst> dynamoStyleXYZList = new List<XYZ_DistanceFromFirst>();

            foreach (var item in xYZList)
            {
                var dynamoXYZ = new XYZ_DistanceFromFirst();
                dynamoXYZ.Point = item;
                // This is the chord distance from the start, not the position along the curve. For
                // an arc, points can therefore sort differently from their order along the curve.
                dynamoXYZ.DistanceToFirst = item.DistanceTo(xYZList.First());
                dynamoStyleXYZList.Add(dynamoXYZ);
            }
            // OrderBy keeps equal distances in their collection order, so duplicate hits stay
            // adjacent.
            var dynamoStyleXYZList2 = dynamoStyleXYZList.OrderBy(p => p.DistanceToFirst).ToList();

            var CounterFirst = true;
            var CounterLast = true;
            // Example with Minimum at 490 mm (about 1.61 ft) and sorted distances 0, 1.0, 5, 9.5
            // and 10 ft. The point at 1.0 is within Minimum of 0, and 9.5 is within Minimum of 10,
            // so the result is 0, 5 and 10. The first and last sorted points are always kept.
            if (dynamoStyleXYZList2.Count > 3)
            {
                if (dynamoStyleXYZList2[0].Point.DistanceTo(dynamoStyleXYZList2[1].Point) < CommonLibrary.Minimum) CounterFirst = false;
                if (dynamoStyleXYZList2[dynamoStyleXYZList2.Count - 1].Point.DistanceTo(dynamoStyleXYZList2[dynamoStyleXYZList2.Count - 1 - 1].Point) < CommonLibrary.Minimum) CounterLast = false;
            }

            xYZList = new List<Autodesk.Revit.DB.XYZ>();
            // Start and end make the count at least 2, and indices 1 and Count − 2 are distinct
            // whenever filtering applies (Count > 3).
            for (int i = 0; i < dynamoStyleXYZList2.Count; i++)
            {
                if(dynamoStyleXYZList2.Count > 3)
                {
                    if (i == 1 && !CounterFirst) continue;
                    if (i == dynamoStyleXYZList2.Count - 1 - 1 && !CounterLast) continue;
                    xYZList.Add(dynamoStyleXYZList2[i].Point);
                }
                else
                {
                    xYZList.Add(dynamoStyleXYZList2[i].Point);
                }
            }
            return xYZList;
        }

        /// <summary>
        /// Builds the same point list as GetPointsFromCurveDividedByLines and also returns a
        /// segment for every input line that meets the curve at exactly two points. Segments from
        /// vertLines go to horizontalLines, and those from horLines go to verticalLines. Both out
        /// lists are created before any intersection is tested, so they are empty rather than null
        /// when nothing matches.
        /// </summary>
        public static List<Autodesk.Revit.DB.XYZ> GetPointsFromCurveDividedByLines2(Autodesk.Revit.DB.Curve curve, 
            List<Autodesk.Revit.DB.Line> vertLines, 
            List<Autodesk.Revit.DB.Line> horLines, 
            out List<Autodesk.Revit.DB.Line> horizontalLines, 
            out List<Autodesk.Revit.DB.Line> verticalLines)
        {
            var xYZList = new List<Autodesk.Revit.DB.XYZ>();

            xYZList.Add(curve.GetEndPoint(0));

            horizontalLines = new List<Autodesk.Revit.DB.Line>();
            verticalLines = new List<Autodesk.Revit.DB.Line>();

            foreach (var item in vertLines)
            {
                var res = curve.Intersect(item, out var ar);
                if (res == Autodesk.Revit.DB.SetComparisonResult.Disjoint) continue;
                if (ar is null) continue;
                if (ar.Size <= 0) continue;
                foreach (Autodesk.Revit.DB.IntersectionResult intersectionResult in ar)
                {
                    xYZList.Add(intersectionResult.XYZPoint);
                }
                // Only exactly two hits form a segment, joining the hits in the order Revit
                // reports them. One hit, or three or more, add points but no segment.
                if (ar.Size == 2)
                {
                    var xyzs = new List<Autodesk.Revit.DB.XYZ>();
                    foreach (Autodesk.Revit.DB.IntersectionResult intersectionResult in ar)
                    {
                        xyzs.Add(intersectionResult.XYZPoint);
                    }
                    horizontalLines.Add(Autodesk.Revit.DB.Line.CreateBound(xyzs[0], xyzs[1]));
                }
            }
            foreach (var item in horLines)
            {
                var res = curve.Intersect(item, out var ar);
                if (res == Autodesk.Revit.DB.SetComparisonResult.Disjoint) continue;
                if (ar is null) continue;
                if (ar.Size <= 0) continue;
                foreach (Autodesk.Revit.DB.IntersectionResult intersectionResult in ar)
                {
                    xYZList.Add(intersectionResult.XYZPoint);
                }
                if (ar.Size == 2)
                {
                    var xyzs = new List<Autodesk.Revit.DB.XYZ>();
                    foreach (Autodesk.Revit.DB.IntersectionResult intersectionResult in ar)
                    {
                        xyzs.Add(intersectionResult.XYZPoint);
                    }
                    verticalLines.Add(Autodesk.Revit.DB.Line.CreateBound(xyzs[0], xyzs[1]));
                }
            }
            // The end is appended after all intersections, exactly as in the first version, so
            // both methods return the same points for the same input.
            xYZList.Add(curve.GetEndPoint(1));
            List<XYZ_DistanceFromFirst> dynamoStyleXYZList = new List<XYZ_DistanceFromFirst>();

            foreach (var item in xYZList)
            {
                var dynamoXYZ = new XYZ_DistanceFromFirst();
                dynamoXYZ.Point = item;
                dynamoXYZ.DistanceToFirst = item.DistanceTo(xYZList.First());
                dynamoStyleXYZList.Add(dynamoXYZ);
            }
            var dynamoStyleXYZList2 = dynamoStyleXYZList.OrderBy(p => p.DistanceToFirst).ToList();


            var CounterFirst = true;
            var CounterLast = true;
            if (dynamoStyleXYZList2.Count > 3)
            {
                // The end trimming applies to the returned points only; the out segments are never
                // shortened or removed by Minimum.
                if (dynamoStyleXYZList2[0].Point.DistanceTo(dynamoStyleXYZList2[1].Point) < Minimum) CounterFirst = false;
                if (dynamoStyleXYZList2[dynamoStyleXYZList2.Count - 1].Point.DistanceTo(dynamoStyleXYZList2[dynamoStyleXYZList2.Count - 1 - 1].Point) < Minimum) CounterLast = false;
            }
            xYZList = new List<Autodesk.Revit.DB.XYZ>();
            for (int i = 0; i < dynamoStyleXYZList2.Count; i++)
            {
                if (dynamoStyleXYZList2.Count > 3)
                {
                    if (i == 1 && !CounterFirst) continue;
                    if (i == dynamoStyleXYZList2.Count - 1 - 1 && !CounterLast) continue;
                    xYZList.Add(dynamoStyleXYZList2[i].Point);
                }
                else
                {
                    xYZList.Add(dynamoStyleXYZList2[i].Point);
                }
            }
            return xYZList;
        }

        /// <summary>
        /// Returns the first listed point that is more than 0.0001 ft from point yet shares its X
        /// within 0.0001, meaning another point on the same constant-X line; Z is not compared.
        /// Returns null when none is found, and a null list is logged and also gives null.
        /// </summary>
        public static Autodesk.Revit.DB.XYZ GetSecondPointOnX(this Autodesk.Revit.DB.XYZ point, List<Autodesk.Revit.DB.XYZ> list)
        {
            try
            {
                foreach (var item in list)
                {
                    // The distance test keeps the point itself, or a copy of it, from being
                    // returned as its own partner.
                    if (item.DistanceTo(point) > 0.0001)
                    {
                        if (Math.Abs(item.X - point.X) < 0.0001)
                        {
                            return item;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                //Show exception message
                AppMain.LoggerShow(exception.ToString());
            }
            return null;
        }
        /// <summary>
        /// The same search as GetSecondPointOnX, comparing Y instead, so it finds another point on
        /// the same constant-Y line.
        /// </summary>
        public static Autodesk.Revit.DB.XYZ GetSecondPointOnY(this Autodesk.Revit.DB.XYZ point, List<Autodesk.Revit.DB.XYZ> list)
        {
            try
            {
                foreach (var item in list)
                {
                    if (item.DistanceTo(point) > 0.0001)
                    {
                        if (Math.Abs(item.Y - point.Y) < 0.0001)
                        {
                            return item;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                //Show exception message
                AppMain.LoggerShow(exception.ToString());
            }
            return null;
        }

        /// <summary>
        /// Cuts each grid line into stretches between points where it crosses the loops at a
        /// lowered boundary duct endpoint. The endpoints of the straight location lines of
        /// boundaryDucts are moved down by height, and each intersection of a grid line with a loop
        /// curve is kept only if it lies within 0.00001 ft of one of them. The kept points are
        /// ordered along the grid line, trimmed near the ends by Minimum, and paired 0–1, 2–3 and
        /// 4–5 into segments longer than 40 mm.
        /// </summary>
        public static List<Autodesk.Revit.DB.Line> GetNetLines(IList<Autodesk.Revit.DB.CurveLoop> cLoops, List<Autodesk.Revit.DB.Line> lines, List<Autodesk.Revit.DB.Mechanical.Duct> boundaryDucts, double height)
        {
            List<Autodesk.Revit.DB.Line> returnedLines = new List<Autodesk.Revit.DB.Line>();
            //Проводник кровли
            var cLoopPoints = new List<Autodesk.Revit.DB.XYZ>();
            foreach (var duct in boundaryDucts)
            {
                //Get Duct Lines
                if ((duct.Location is not Autodesk.Revit.DB.LocationCurve locationCurve)) continue;
                if (locationCurve.Curve is not Autodesk.Revit.DB.Line justLine) continue;

                // Only Z changes: each endpoint is lowered by height, so a crossing is kept only
                // where a loop curve passes through that lowered position.
                cLoopPoints.Add(new Autodesk.Revit.DB.XYZ(justLine.GetEndPoint(0).X,
                                                          justLine.GetEndPoint(0).Y,
                                                          justLine.GetEndPoint(0).Z - height));
                cLoopPoints.Add(new Autodesk.Revit.DB.XYZ(justLine.GetEndPoint(1).X,
                                                          justLine.GetEndPoint(1).Y,
                                                          justLine.GetEndPoint(1).Z - height));
            }
            //Сетка
            foreach (var line in lines)
            {
                var xyzs = new List<Autodesk.Revit.DB.XYZ>();
                // Every curve of every loop is intersected, so a hit at a shared vertex can be
                // reported by both neighbouring curves and appear twice in xyzs.
                foreach (var cLoop in cLoops)
                {
                    foreach (var cLoopCurve in cLoop)
                    {
                        var res = cLoopCurve.Intersect(line, out var ar);
                        if (res == Autodesk.Revit.DB.SetComparisonResult.Disjoint) continue;
                        if (ar is null) continue;
                        if (ar.Size <= 0) continue;
                        foreach (Autodesk.Revit.DB.IntersectionResult intersectionResult in ar)
                        {
                            foreach (var point in cLoopPoints)
                            {
                                // The break stops at the first matching endpoint, so one
                                // intersection is added once however many endpoints lie near it.
                                if (point.DistanceTo(intersectionResult.XYZPoint) < 0.00001)
                                {
                                    xyzs.Add(intersectionResult.XYZPoint);
                                    break;
                                }
                            }
                        }
                    }
                }
                List<XYZ_DistanceFromFirst> dynamoStyleXYZList = new List<XYZ_DistanceFromFirst>();
                foreach (var item in xyzs)
                {
                    var dynamoXYZ = new XYZ_DistanceFromFirst();
                    dynamoXYZ.Point = item;
                    // The distance is measured from the grid line's start, so the hits are
                    // ordered along the line.
                    dynamoXYZ.DistanceToFirst = item.DistanceTo(line.GetEndPoint(0));
                    dynamoStyleXYZList.Add(dynamoXYZ);
                }
                var dynamoStyleXYZList2 = dynamoStyleXYZList.OrderBy(p => p.DistanceToFirst).ToList();
                //Minimum удаление
                var CounterFirst = true;
                var CounterLast = true;
                // The trimming matches GetPointsFromCurveDividedByLines: with more than three
                // hits, the second and second-to-last are dropped when closer than Minimum to
                // their end neighbours.
                if (dynamoStyleXYZList2.Count > 3)
                {
                    if (dynamoStyleXYZList2[0].Point.DistanceTo(dynamoStyleXYZList2[1].Point) < CommonLibrary.Minimum) CounterFirst = false;
                    if (dynamoStyleXYZList2[dynamoStyleXYZList2.Count - 1].Point.DistanceTo(dynamoStyleXYZList2[dynamoStyleXYZList2.Count - 1 - 1].Point) < CommonLibrary.Minimum) CounterLast = false;
                }
                xyzs = new List<Autodesk.Revit.DB.XYZ>();
                for (int i = 0; i < dynamoStyleXYZList2.Count; i++)
                {
                    if (dynamoStyleXYZList2.Count > 3)
                    {
                        if (i == 1 && !CounterFirst) continue;
                        if (i == dynamoStyleXYZList2.Count - 1 - 1 && !CounterLast) continue;
                        xyzs.Add(dynamoStyleXYZList2[i].Point);
                    }
                    else
                    {
                        xyzs.Add(dynamoStyleXYZList2[i].Point);
                    }
                }
                // Hits are paired in order: first with second, third with fourth, fifth with
                // sixth. A pair 40 mm apart or less is skipped, and any count other than 2, 4 or 6
                // adds no segment for this grid line. Example: hits at 1, 3, 7 and 9 ft along the
                // line give segments 1–3 and 7–9.
                if (xyzs.Count == 2)
                {
                    if (xyzs[0].DistanceTo(xyzs[1]) > DoubleIntExtension.MMIntoFeet(40)) returnedLines.Add(Autodesk.Revit.DB.Line.CreateBound(xyzs[0], xyzs[1]));
                }
                if (xyzs.Count == 4)
                {
                    if (xyzs[0].DistanceTo(xyzs[1]) > DoubleIntExtension.MMIntoFeet(40)) returnedLines.Add(Autodesk.Revit.DB.Line.CreateBound(xyzs[0], xyzs[1]));
                    if (xyzs[2].DistanceTo(xyzs[3]) > DoubleIntExtension.MMIntoFeet(40)) returnedLines.Add(Autodesk.Revit.DB.Line.CreateBound(xyzs[2], xyzs[3]));
                }
                if (xyzs.Count == 6)
                {
                    if (xyzs[0].DistanceTo(xyzs[1]) > DoubleIntExtension.MMIntoFeet(40)) returnedLines.Add(Autodesk.Revit.DB.Line.CreateBound(xyzs[0], xyzs[1]));
                    if (xyzs[2].DistanceTo(xyzs[3]) > DoubleIntExtension.MMIntoFeet(40)) returnedLines.Add(Autodesk.Revit.DB.Line.CreateBound(xyzs[2], xyzs[3]));
                    if (xyzs[4].DistanceTo(xyzs[5]) > DoubleIntExtension.MMIntoFeet(40)) returnedLines.Add(Autodesk.Revit.DB.Line.CreateBound(xyzs[4], xyzs[5]));
                }
            }
            // Segments from all grid lines are collected in grid-line order; a grid line can
            // contribute zero to three segments.
            return returnedLines;
        }
        /// <summary>
        /// Works the same as the duct overload, but the lowered endpoints come directly from
        /// boundaryCurves. Only curves that are Lines add endpoints; arcs and other curve types are
        /// ignored.
        /// </summary>
        public static List<Autodesk.Revit.DB.Line> GetNetLines(IList<Autodesk.Revit.DB.CurveLoop> cLoops, List<Autodesk.Revit.DB.Line> lines, List<Autodesk.Revit.DB.Curve> boundaryCurves, double height)
        {
            List<Autodesk.Revit.DB.Line> returnedLines = new List<Autodesk.Revit.DB.Line>();
            //Проводник кровли
            var cLoopPoints = new List<Autodesk.Revit.DB.XYZ>();
            foreach (var boundaryCurve in boundaryCurves)
            {
                if (boundaryCurve is not Autodesk.Revit.DB.Line justLine) continue;

                cLoopPoints.Add(new Autodesk.Revit.DB.XYZ(justLine.GetEndPoint(0).X,
                                                          justLine.GetEndPoint(0).Y,
                                                          justLine.GetEndPoint(0).Z - height));
                cLoopPoints.Add(new Autodesk.Revit.DB.XYZ(justLine.GetEndPoint(1).X,
                                                          justLine.GetEndPoint(1).Y,
                                                          justLine.GetEndPoint(1).Z - height));
            }
            //Сетка
            foreach (var line in lines)
            {
                var xyzs = new List<Autodesk.Revit.DB.XYZ>();
                foreach (var cLoop in cLoops)
                {
                    foreach (var cLoopCurve in cLoop)
                    {
                        var res = cLoopCurve.Intersect(line, out var ar);
                        if (res == Autodesk.Revit.DB.SetComparisonResult.Disjoint) continue;
                        if (ar is null) continue;
                        if (ar.Size <= 0) continue;
                        foreach (Autodesk.Revit.DB.IntersectionResult intersectionResult in ar)
                        {
                            foreach (var point in cLoopPoints)
                            {
                                // Hits are matched with the same 0.00001 ft tolerance as the duct
                                // overload, so both overloads keep the same crossings for the same
                                // endpoint positions.
                                if (point.DistanceTo(intersectionResult.XYZPoint) < 0.00001)
                                {
                                    xyzs.Add(intersectionResult.XYZPoint);
                                    break;
                                }
                            }
                        }
                    }
                }
                List<XYZ_DistanceFromFirst> dynamoStyleXYZList = new List<XYZ_DistanceFromFirst>();
                foreach (var item in xyzs)
                {
                    var dynamoXYZ = new XYZ_DistanceFromFirst();
                    dynamoXYZ.Point = item;
                    dynamoXYZ.DistanceToFirst = item.DistanceTo(line.GetEndPoint(0));
                    dynamoStyleXYZList.Add(dynamoXYZ);
                }
                var dynamoStyleXYZList2 = dynamoStyleXYZList.OrderBy(p => p.DistanceToFirst).ToList();
                //Minimum удаление
                var CounterFirst = true;
                var CounterLast = true;
                if (dynamoStyleXYZList2.Count > 3)
                {
                    if (dynamoStyleXYZList2[0].Point.DistanceTo(dynamoStyleXYZList2[1].Point) < Minimum) CounterFirst = false;
                    if (dynamoStyleXYZList2[dynamoStyleXYZList2.Count - 1].Point.DistanceTo(dynamoStyleXYZList2[dynamoStyleXYZList2.Count - 1 - 1].Point) < Minimum) CounterLast = false;
                }
                xyzs = new List<Autodesk.Revit.DB.XYZ>();
                for (int i = 0; i < dynamoStyleXYZList2.Count; i++)
                {
                    if (dynamoStyleXYZList2.Count > 3)
                    {
                        if (i == 1 && !CounterFirst) continue;
                        if (i == dynamoStyleXYZList2.Count - 1 - 1 && !CounterLast) continue;
                        xyzs.Add(dynamoStyleXYZList2[i].Point);
                    }
                    else
                    {
                        xyzs.Add(dynamoStyleXYZList2[i].Point);
                    }
                }
                // The same pairing and 40 mm length rule as the duct overload; counts other than
                // 2, 4 or 6 add nothing.
                if (xyzs.Count == 2)
                {
                    if (xyzs[0].DistanceTo(xyzs[1]) > DoubleIntExtension.MMIntoFeet(40)) returnedLines.Add(Autodesk.Revit.DB.Line.CreateBound(xyzs[0], xyzs[1]));
                }
                if (xyzs.Count == 4)
                {
                    if (xyzs[0].DistanceTo(xyzs[1]) > DoubleIntExtension.MMIntoFeet(40)) returnedLines.Add(Autodesk.Revit.DB.Line.CreateBound(xyzs[0], xyzs[1]));
                    if (xyzs[2].DistanceTo(xyzs[3]) > DoubleIntExtension.MMIntoFeet(40)) returnedLines.Add(Autodesk.Revit.DB.Line.CreateBound(xyzs[2], xyzs[3]));
                }
                if (xyzs.Count == 6)
                {
                    if (xyzs[0].DistanceTo(xyzs[1]) > DoubleIntExtension.MMIntoFeet(40)) returnedLines.Add(Autodesk.Revit.DB.Line.CreateBound(xyzs[0], xyzs[1]));
                    if (xyzs[2].DistanceTo(xyzs[3]) > DoubleIntExtension.MMIntoFeet(40)) returnedLines.Add(Autodesk.Revit.DB.Line.CreateBound(xyzs[2], xyzs[3]));
                    if (xyzs[4].DistanceTo(xyzs[5]) > DoubleIntExtension.MMIntoFeet(40)) returnedLines.Add(Autodesk.Revit.DB.Line.CreateBound(xyzs[4], xyzs[5]));
                }
            }
            return returnedLines;
        }

        /// <summary>
        /// Maps the symbol's family name, built as AppMain.Os plus a fixed suffix, to the direction
        /// in which GetRotationPoint offsets an instance. The first eight names return the zero
        /// vector, so those instances get no offset. All other listed names, any unlisted name and
        /// a null symbol return +Z. Matching is exact string equality, so a name differing by a
        /// single character falls through to the default.
        /// </summary>
        public static Autodesk.Revit.DB.XYZ GetShiftDirection(this Autodesk.Revit.DB.FamilySymbol symbol)
        {
            if (symbol is null) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            var famName = symbol.FamilyName;

            if (famName.Equals(AppMain.Os + "_Держатель для круглых проводников с дюбелем L-250")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 0.0);
            else if (famName.Equals(AppMain.Os + "_Держатель для круглых проводников с дюбелем L-160")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 0.0);
            else if (famName.Equals(AppMain.Os + "_Держатель для круглых проводников с дюбелем L-120")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 0.0);
            else if (famName.Equals(AppMain.Os + "_Держатель для круглых проводников с дюбелем L-100")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 0.0);
            else if (famName.Equals(AppMain.Os + "_Держатель для круглых проводников с подложкой")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 0.0);
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый для круглых проводников 8 мм")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 0.0);
            else if (famName.Equals(AppMain.Os + "_Держатель KЛИК для круглых проводников")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 0.0);
            else if (famName.Equals(AppMain.Os + "_Держатель для круглых проводников")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 0.0);
            else if (famName.Equals(AppMain.Os + "_Держатель высокий с пластиковым основанием заполненным бетоном для круглых проводников")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый H-60 с бетоном для круглых проводников")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый H-65 с бетоном для круглых проводников")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый с бетоном для круглых проводников")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель КЛИК круглого проводника на пластине под черепицу")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель круглого проводника на гибкой пластине под черепицу")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель круглого проводника на пластине")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый круглого проводника на пластине")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель KЛИК круглого проводника на пластине")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель KЛИК круглого проводника под черепицу")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый круглого проводника под черепицу")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель круглого проводника на пластине под черепицу")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель универсальный на кровлю")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый круглого проводника на пластине под черепицу")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель фальцевый_ромбовый")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель фальцевый на кровлю")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель скоба KЛИК на кровлю")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель скоба на кровлю")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель универсальный с зажимом на кровлю")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель универсальный на угловой конёк для прутка")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель на угловой конёк")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель KЛИК на угловой конёк")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый на угловой конёк")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель универсальный для круглого проводника на круглый конёк")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель на круглый конёк")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель KЛИК на круглый конёк")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый на круглый конёк")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель на кровлю приклеиваемый")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else if (famName.Equals(AppMain.Os + "_Держатель круглого проводника коньковый диаметром 8 для черепицы на пружине")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
            else return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);
        }
        /// <summary>
        /// Maps the same family-name scheme to an axis direction. The first eight names give Z;
        /// five names give Y; the remaining listed names, unlisted names and a null symbol give X.
        /// Because the comparison is exact, adding a family means adding its name here spelled
        /// exactly as in the model, or it gets X.
        /// </summary>
        public static Autodesk.Revit.DB.XYZ GetConductorDirection(this Autodesk.Revit.DB.FamilySymbol symbol)
        {
            if (symbol is null) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);
            var famName = symbol.FamilyName;

            if (famName.Equals(AppMain.Os + "_Держатель для круглых проводников с дюбелем L-250")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);          //по Z
            else if (famName.Equals(AppMain.Os + "_Держатель для круглых проводников с дюбелем L-160")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);        //по Z
            else if (famName.Equals(AppMain.Os + "_Держатель для круглых проводников с дюбелем L-120")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);        //по Z
            else if (famName.Equals(AppMain.Os + "_Держатель для круглых проводников с дюбелем L-100")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);        //по Z
            else if (famName.Equals(AppMain.Os + "_Держатель для круглых проводников с подложкой")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);               //по Z
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый для круглых проводников 8 мм")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);       //по Z
            else if (famName.Equals(AppMain.Os + "_Держатель KЛИК для круглых проводников")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);                          //по Z
            else if (famName.Equals(AppMain.Os + "_Держатель для круглых проводников")) return new Autodesk.Revit.DB.XYZ(0.0, 0.0, 1.0);                                //по Z
            else if (famName.Equals(AppMain.Os + "_Держатель высокий с пластиковым основанием заполненным бетоном для круглых проводников")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);   //по X
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый H-60 с бетоном для круглых проводников")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                    //по X
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый H-65 с бетоном для круглых проводников")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                    //по X
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый с бетоном для круглых проводников")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                         //по X
            else if (famName.Equals(AppMain.Os + "_Держатель КЛИК круглого проводника на пластине под черепицу")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                     //по X
            else if (famName.Equals(AppMain.Os + "_Держатель круглого проводника на гибкой пластине под черепицу")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                    //по X
            else if (famName.Equals(AppMain.Os + "_Держатель круглого проводника на пластине")) return new Autodesk.Revit.DB.XYZ(0.0, 1.0, 0.0);                                             //по Y
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый круглого проводника на пластине")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                    //по X
            else if (famName.Equals(AppMain.Os + "_Держатель KЛИК круглого проводника на пластине")) return new Autodesk.Revit.DB.XYZ(0.0, 1.0, 0.0);                                                  //по Y
            else if (famName.Equals(AppMain.Os + "_Держатель KЛИК круглого проводника под черепицу")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                                  //по X
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый круглого проводника под черепицу")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                   //по X
            else if (famName.Equals(AppMain.Os + "_Держатель круглого проводника на пластине под черепицу")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                    //по X
            else if (famName.Equals(AppMain.Os + "_Держатель универсальный на кровлю")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                                      //по X
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый круглого проводника на пластине под черепицу")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                   //по X
            else if (famName.Equals(AppMain.Os + "_Держатель фальцевый_ромбовый")) return new Autodesk.Revit.DB.XYZ(0.0, 1.0, 0.0);                                                           //по Y
            else if (famName.Equals(AppMain.Os + "_Держатель фальцевый на кровлю")) return new Autodesk.Revit.DB.XYZ(0.0, 1.0, 0.0);                                                           //по Y
            else if (famName.Equals(AppMain.Os + "_Держатель скоба KЛИК на кровлю")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                                         //по X
            else if (famName.Equals(AppMain.Os + "_Держатель скоба на кровлю")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                                                //по X
            else if (famName.Equals(AppMain.Os + "_Держатель универсальный с зажимом на кровлю")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                              //по X
            else if (famName.Equals(AppMain.Os + "_Держатель универсальный на угловой конёк для прутка")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                      //по X
            else if (famName.Equals(AppMain.Os + "_Держатель на угловой конёк")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                                             //по X
            else if (famName.Equals(AppMain.Os + "_Держатель KЛИК на угловой конёк")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                                         //по X
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый на угловой конёк")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                                //по X
            else if (famName.Equals(AppMain.Os + "_Держатель универсальный для круглого проводника на круглый конёк")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                      //по X
            else if (famName.Equals(AppMain.Os + "_Держатель на круглый конёк")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                                         //по X
            else if (famName.Equals(AppMain.Os + "_Держатель KЛИК на круглый конёк")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                                     //по X
            else if (famName.Equals(AppMain.Os + "_Держатель пластиковый на круглый конёк")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                            //по X
            else if (famName.Equals(AppMain.Os + "_Держатель на кровлю приклеиваемый")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);                                                  //по X
            else if (famName.Equals(AppMain.Os + "_Держатель круглого проводника коньковый диаметром 8 для черепицы на пружине")) return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);           //по X
            else if (famName.Equals(AppMain.Os + "_Держатель_для_токоотвода_HVI_с_бетоном")) return new Autodesk.Revit.DB.XYZ(0.0, 1.0, 0.0);
            else return new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0);
        }

        /// <summary>
        /// Returns the angle in radians, from 0 up to but not including 2π, measured
        /// counter-clockwise from +X to the instance's X basis projected onto XY. Directions within
        /// 0.0001 of an axis map straight to 0, π/2, π or 3π/2. Other directions are measured
        /// within their quadrant from that quadrant's starting axis. Example: a basis of (−0.5,
        /// 0.866, 0) is 30° from +Y in the second quadrant, giving 30° + 90° = 120° (about 2.094
        /// rad).
        /// </summary>
        public static double GetXYRotationAngle(this Autodesk.Revit.DB.FamilyInstance familyInstance)
        {
            // Define the original vector "a" using the XYZ class
            var x = familyInstance.GetTotalTransform().BasisX;
            // Z is dropped before normalizing, so only the plan direction counts; a tilted
            // instance gives the angle of its projection onto XY.
            var a = new Autodesk.Revit.DB.XYZ(x.X, x.Y, 0).Normalize();

            // Define vectors to check if "a" already aligns with the X and Y axes
            var xAxis = new Autodesk.Revit.DB.XYZ(1.0, 0.0, 0.0); // X axis
            var yAxis = new Autodesk.Revit.DB.XYZ(0.0, 1.0, 0.0); // Y axis

            var xAxisNeg = new Autodesk.Revit.DB.XYZ(-1.0, 0.0, 0.0); // -X axis
            var yAxisNeg = new Autodesk.Revit.DB.XYZ(0.0, -1.0, 0.0); // -Y axis

            // Check if "a" is already aligned with the X axis
            if (a.DistanceTo(new Autodesk.Revit.DB.XYZ(0.0, 0.0, 0.0)) < 0.0001)
                return 0.0;
            else if (a.DistanceTo(xAxis) < 0.0001)
                return 0.0;
            else if (a.DistanceTo(yAxis) < 0.0001)
                return Math.PI / 2;
            else if (a.DistanceTo(xAxisNeg) < 0.0001)
                return Math.PI;
            else if (a.DistanceTo(yAxisNeg) < 0.0001)
                return Math.PI * 1.5;
            else
            {
                // AngleTo returns an unsigned angle, which is why each quadrant adds its own base
                // angle. For example, (0.866, −0.5) is 60° from −Y and gives 60° + 270° = 330°.
                if (a.Y > 0 && a.X > 0) return a.AngleTo(xAxis);
                else if (a.Y > 0 && a.X < 0) return a.AngleTo(yAxis) + Math.PI / 2;
                else if (!(a.Y > 0) && a.X < 0) return a.AngleTo(xAxisNeg) + Math.PI;
                else if (!(a.Y > 0) && a.X > 0) return a.AngleTo(yAxisNeg) + Math.PI * 1.5;
            }
            // Reached only when neither the axis tests nor the quadrant tests match; it returns 0,
            // the same as an unrotated instance.
            return 0.0;
        }
        public static double GetShift(this Autodesk.Revit.DB.FamilySymbol symbol)
        {
            double shift = 0.0;
            if (symbol is null) return 0.0;
            // Reads the type parameter by its exact name, in Revit's internal units. A missing
            // parameter gives 0, as a null symbol does.
            shift = symbol.LookupParameter("Смещение основы от проводника")?.AsDouble() ?? 0;
            return shift;
        }

        /// <summary>
        /// Offsets the instance's location point by GetShift along GetShiftDirection, turning that
        /// direction about Z by the instance's plan angle so the offset follows the instance's
        /// rotation. Instances not placed by a point return XYZ.Zero. Example: with a +Z direction
        /// and a 0.1 ft shift, the rotation leaves the vector unchanged and the point comes back
        /// 0.1 ft above the location; a family with a zero direction returns the location itself.
        /// </summary>
        public static Autodesk.Revit.DB.XYZ GetRotationPoint(this Autodesk.Revit.DB.FamilyInstance instance)
        {
            if (instance.Location is not Autodesk.Revit.DB.LocationPoint locationPoint) return Autodesk.Revit.DB.XYZ.Zero;

            var degree = GetXYRotationAngle(instance);                  //Поверни на угол точку
            var direct = GetShiftDirection(instance.Symbol);            //Куда смещать
            var distance = GetShift(instance.Symbol);                   //Сколько смещать, в Тип через параметр

            // The rotation is about the origin because it acts on an offset vector, not on a
            // position; the location point is added afterwards.
            var t = Autodesk.Revit.DB.Transform.CreateRotationAtPoint(Autodesk.Revit.DB.XYZ.BasisZ, degree, Autodesk.Revit.DB.XYZ.Zero);  //Оборот на угол
            var point = locationPoint.Point + t.OfPoint(direct * distance);                                                                //Итоговая точка

            return point;
        }
    }
}
