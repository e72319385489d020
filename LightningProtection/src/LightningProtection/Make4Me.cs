/*
 * Finds crossing points in the XY plane between Revit lines and arcs, and between a segment and
 * the curves of a set of curve loops, ignoring Z in the geometry and attaching a Z taken from one
 * of the inputs. The curve-pair Intersection picks a formula by the pair of curve types: a
 * parametric solve for two lines, the circle–circle chord construction for two arcs, or a
 * quadratic from putting the line into the circle equation. The point-based Intersection repeats
 * the line–line solve on four raw points. The segment-versus-loops Intersections flattens every
 * loop curve to the segment's Z, runs that solve, keeps hits that lie on the loop curve, removes
 * near-duplicates, and prunes pairs that run along a loop edge. The Line-versus-loops overload
 * uses Revit's own Curve.Intersect instead. AngleBetween measures the angle between the lines from
 * a centre to two points by their slopes; all members are static and share no state.
 */
using Autodesk.Revit.DB;

using System;
using System.Collections.Generic;
using System.Linq;

namespace LightningProtection
{
    /// <summary>
    /// Has no fields, so every call depends only on its arguments and returns a newly built result.
    /// </summary>
    public static class Make4Me
    {
        /// <summary>
        /// Пересечение 2 кривых (Курьезно нету в сумерках, а ведь встречал :D )
        /// </summary>
        public static XYZ Intersection(Curve curve1, Curve curve2, out string report)
        {
            // Only Line/Line, Arc/Arc, Arc/Line and Line/Arc pairs are solved; any other pair of
            // curve types falls through to the final return with null and an empty report. Every
            // branch tests X and Y only, and the report collects a trace of the branch taken and,
            // for arc/line, the quadratic's coefficients.
            XYZ intersectionXYZ = null;
            report = string.Empty;

            if (curve1 is Line && curve2 is Line)
            {
                Line line1 = (Line)curve1;
                Line line2 = (Line)curve2;
                XYZ startPoint1 = line1.GetEndPoint(0);
                XYZ endPoint1 = line1.GetEndPoint(1);
                XYZ startPoint2 = line2.GetEndPoint(0);
                XYZ endPoint2 = line2.GetEndPoint(1);

                // d1 and d2 are the direction vectors from each start point to its end point, and
                // r is the offset from line1's start to line2's start; the lines are p1 + w*d1 and
                // p2 + t*d2.
                XYZ leadingCoefficientLine1 = endPoint1 - startPoint1;
                XYZ leadingCoefficientLine2 = endPoint2 - startPoint2;
                XYZ r = startPoint2 - startPoint1;
                report = "\nLine / Line\n";
                // Cramer's rule solves p1 + w*d1 = p2 + t*d2 in XY for w. Example: line1
                // (0,0)-(2,2), line2 (0,2)-(2,0): d1=(2,2), d2=(2,-2), r=(0,2), numerator
                // 2*2-(-2)*0=4, denominator 2*2-(-2)*2=8, w=0.5, point (1,1). When the lines are
                // parallel the denominator is 0 and double division yields infinity or NaN without
                // throwing; w is used only in the last branch, which needs that denominator's
                // square to be at least 0.00001.
                double w = (leadingCoefficientLine2.X * r.Y - leadingCoefficientLine2.Y * r.X) / (leadingCoefficientLine2.X * leadingCoefficientLine1.Y - leadingCoefficientLine2.Y * leadingCoefficientLine1.X);

                // Shared endpoints are tested before any solving, so segments chained end to start
                // return the exact shared vertex. The test uses full 3D distance under 0.00001.
                if (startPoint1.DistanceTo(endPoint2) < 0.00001)
                {
                    intersectionXYZ = startPoint1;
                    report += "p = p1\n";
                }
                else if (startPoint2.DistanceTo(endPoint1) < 0.00001)
                {
                    // Line2's start meeting line1's end gives line2's start point as the result.
                    intersectionXYZ = startPoint2;
                    report += "p = p2\n";
                }
                else if ((startPoint1.X - endPoint1.X) * (startPoint1.X - endPoint1.X) < 0.00001 && (startPoint2.X - endPoint2.X) * (startPoint2.X - endPoint2.X) < 0.00001)
                {
                    // Both lines are vertical in XY when each squared X span is under 0.00001, so
                    // their X spans are below about 0.0032. Only X values are compared inside this
                    // branch; if neither test passes the result stays null.
                    report += "|| lines \n";
                    // A squared X difference under 0.0001 means the X values lie within 0.01. If
                    // both tests pass, the second assignment wins and the result is line2's start.
                    if ((startPoint1.X - endPoint2.X) * (startPoint1.X - endPoint2.X) < 0.0001)
                    {
                        intersectionXYZ = startPoint1;
                        report += "p = p1\n";
                    }
                    if ((startPoint2.X - endPoint1.X) * (startPoint2.X - endPoint1.X) < 0.0001)
                    {
                        intersectionXYZ = startPoint2;
                        report += "p = p2\n";
                    }
                }

                else if ((startPoint1.Y - endPoint1.Y) * (startPoint1.Y - endPoint1.Y) < 0.00001 && (startPoint2.Y - endPoint2.Y) * (startPoint2.Y - endPoint2.Y) < 0.00001)
                {
                    // This is the horizontal counterpart of the vertical branch: it compares Y
                    // values only, with the same tolerances, and the second match overrides the
                    // first.
                    report += "= lines \n";

                    if ((startPoint1.Y - endPoint2.Y) * (startPoint1.Y - endPoint2.Y) < 0.0001)
                    {
                        try
                        {
                            intersectionXYZ = startPoint1;
                        }
                        catch (Exception ex) { report += $"{ex}\n"; }
                    }
                    if ((startPoint2.Y - endPoint1.Y) * (startPoint2.Y - endPoint1.Y) < 0.0001)
                    {
                        try
                        {
                            intersectionXYZ = startPoint2;
                        }
                        catch (Exception ic) { report += $"{ic}\n"; }
                    }
                }

                else if ((leadingCoefficientLine2.X * leadingCoefficientLine1.Y - leadingCoefficientLine2.Y * leadingCoefficientLine1.X) * (leadingCoefficientLine2.X * leadingCoefficientLine1.Y - leadingCoefficientLine2.Y * leadingCoefficientLine1.X) < 0.00001)
                {
                }
                else
                {
                    // This is reached only when the lines do not meet end to end, are not both
                    // vertical or both horizontal, and are not parallel (squared XY cross product
                    // of the directions at least 0.00001). One vertical line and one horizontal
                    // line also land here.
                    report += "/ lines расчет\n";
                    // The point p1 + w*d1 is not clipped to either segment, so a w below 0 or
                    // above 1 gives a point on line1's extension.
                    double iffX = startPoint1.X + w * leadingCoefficientLine1.X;
                    double ifYY = startPoint1.Y + w * leadingCoefficientLine1.Y;
                    // The Z value comes from line1's start point, because the solve uses only X
                    // and Y.
                    intersectionXYZ = new XYZ(iffX, ifYY, startPoint1.Z);
                    report += $"p = {intersectionXYZ}\n";
                }
            }
            else if (curve1 is Arc && curve2 is Arc)
            {
                // Both arcs are handled as full circles given by centre and radius in XY; their
                // end points are used only to detect arcs that join and to choose between the two
                // crossing points.
                Arc arc1 = (Arc)curve1;
                Arc arc2 = (Arc)curve2;
                XYZ startPoint1 = arc1.GetEndPoint(0);
                XYZ endPoint1 = arc1.GetEndPoint(1);
                XYZ startPoint2 = arc2.GetEndPoint(0);
                XYZ endPoint2 = arc2.GetEndPoint(1);
                XYZ center1 = arc1.Center;
                XYZ center2 = arc2.Center;

                double x1 = center1.X;
                double y1 = center1.Y;
                double r1 = arc1.Radius;
                double x2 = center2.X;
                double y2 = center2.Y;
                double r2 = arc2.Radius;

                XYZ intersectionXYZ1 = null;
                XYZ intersectionXYZ2 = null;

                report = "\nArc / Arc\n";

                // The join test requires X and Y each to differ by less than 0.01 (squared under
                // 0.0001). When arc1's end meets arc2's start, that start point is returned as is.
                if ((endPoint1 - startPoint2).X * (endPoint1 - startPoint2).X < 0.0001 && (endPoint1 - startPoint2).Y * (endPoint1 - startPoint2).Y < 0.0001)
                {
                    try
                    {
                        intersectionXYZ = startPoint2;
                    }
                    catch (Exception ex) { report += $"{ex}\n"; }
                }
                else if ((startPoint1 - endPoint2).X * (startPoint1 - endPoint2).X < 0.0001 && (startPoint1 - endPoint2).Y * (startPoint1 - endPoint2).Y < 0.0001)
                {
                    try
                    {
                        intersectionXYZ = startPoint1;
                    }
                    catch (Exception ex) { report += $"{ex}\n"; }
                }
                else
                {
                    // Reached when the arcs do not join end to start in either order.
                    report += "Arc / Arc: Непонятная ситуация \n";
                    // d is the XY distance between the two centres.
                    double d = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
                    // Three cases leave the result null: equal circles with the same centre
                    // (infinitely many common points), d > r1 + r2 (the circles are apart), and d
                    // < |r1 - r2| (one circle lies inside the other).
                    if ((d * d) < 0.0001 && ((r1 - r2) * (r1 - r2)) < 0.0001)
                    {

                    }
                    else if (d > (r1 + r2))
                    {

                    }
                    else if (d < Math.Abs(r1 - r2))
                    {

                    }
                    else
                    {
                        report += "Arc / Arc: расчет \n";
                        // a is the distance from centre1 to the midpoint of the common chord along
                        // the line of centres, and h is half the chord length. Example: centres
                        // (0,0) and (6,0), r1 = r2 = 5, d = 6: a = (25-25+36)/12 = 3, h =
                        // sqrt(25-9) = 4.
                        double a = ((r1 * r1) - (r2 * r2) + (d * d)) / (2.0 * d);
                        double h = Math.Sqrt((r1 * r1) - (a * a));
                        // p is the midpoint of the chord; only its X and Y are used below.
                        XYZ p = center1 + (a * (center2 - center1)) / d;
                        // The two candidates are p moved by ±h along the perpendicular to the
                        // centre line. In the example p=(3,0) gives (3,-4) first and (3,4) second.
                        double x3 = p.X + (h * (center2.Y - center1.Y) / d);
                        double y3 = p.Y - (h * (center2.X - center1.X) / d);
                        double x33 = p.X - (h * (center2.Y - center1.Y) / d);
                        double y33 = p.Y + (h * (center2.X - center1.X) / d);
                        // The first candidate takes centre1's Z and the second takes centre2's Z.
                        intersectionXYZ1 = new XYZ(x3, y3, center1.Z);
                        intersectionXYZ2 = new XYZ(x33, y33, center2.Z);
                        // These are full 3D lengths, unlike the per-axis XY join test above.
                        double l1 = (endPoint1 - startPoint2).GetLength();
                        double l2 = (startPoint1 - endPoint2).GetLength();
                        // The candidate kept is the one closer to arc1's end, when arc1's end lies
                        // nearer arc2's start than arc1's start lies to arc2's end. In the other
                        // case the candidate closer to arc1's start is kept.
                        if (l1 < l2)
                        {
                            double h1p1 = (endPoint1 - intersectionXYZ1).GetLength();
                            double h1p2 = (endPoint1 - intersectionXYZ2).GetLength();
                            if (h1p1 < h1p2)
                            {
                                intersectionXYZ = intersectionXYZ1;
                            }
                            else
                            {
                                intersectionXYZ = intersectionXYZ2;
                            }
                        }
                        else
                        {
                            double h2p1 = (startPoint1 - intersectionXYZ1).GetLength();
                            double h2p2 = (startPoint1 - intersectionXYZ2).GetLength();
                            if (h2p1 < h2p2)
                            {
                                intersectionXYZ = intersectionXYZ1;
                            }
                            else
                            {
                                intersectionXYZ = intersectionXYZ2;
                            }
                        }
                    }
                }
            }
            else if (curve1 is Arc && curve2 is Line)
            {
                // The arc is the circle (x-x1)² + (y-y1)² = r² in XY. The line is written as
                // vertical, horizontal or y = kx + b, put into that equation, and the quadratic A
                // t² + B t + C = 0 with D = B² - 4AC is solved.
                Arc arc = (Arc)curve1;
                Line line = (Line)curve2;
                XYZ startPointArc = arc.GetEndPoint(0);
                XYZ endPointArc = arc.GetEndPoint(1);
                XYZ startPointLine = line.GetEndPoint(0);
                XYZ endPointLine = line.GetEndPoint(1);
                // The line's endpoints are ordered by ascending X, and equal X also swaps them.
                // The slope and intercept below come out the same for either order.
                if (startPointLine.X < endPointLine.X)
                {
                    startPointLine = line.GetEndPoint(0);
                    endPointLine = line.GetEndPoint(1);
                }
                else
                {
                    startPointLine = line.GetEndPoint(1);
                    endPointLine = line.GetEndPoint(0);
                }
                XYZ center = arc.Center;
                double x1 = center.X;
                double y1 = center.Y;
                double r = arc.Radius;
                XYZ intersection1 = null;
                XYZ intersection2 = null;
                // These hold A, B, C and D of the current quadratic; each branch overwrites all
                // four before use.
                double aquadratic = 1;
                double bquadratic = 0.0;
                double cquadratic = 0.0;
                double dquadratic = 0.0;

                report = "\nArc / Line\n";
                // A vertical line x = X0 gives y² - 2·y1·y + (y1² - r² + (X0 - x1)²) = 0. Example:
                // centre (0,0), r=5, X0=3: B=0, C=-16, D=64, y = ±4, candidates (3,4) and (3,-4).
                if ((startPointLine.X - endPointLine.X) * (startPointLine.X - endPointLine.X) < 0.0001)
                {
                    aquadratic = 1;
                    bquadratic = -2 * y1;
                    cquadratic = (y1 * y1) - (r * r) + (startPointLine.X * startPointLine.X) - 2 * startPointLine.X * x1 + (x1 * x1);
                    dquadratic = (bquadratic * bquadratic) - 4 * aquadratic * cquadratic;
                    // A squared discriminant under 0.00001 (|D| below about 0.0032) is set to 0,
                    // so a nearly tangent line gives one repeated root instead of null. A clearly
                    // negative D returns null at once, and the report then holds no coefficients.
                    if ((dquadratic * dquadratic) < 0.00001)
                    {
                        report += "| D = 0\n";
                        dquadratic = 0;
                    }
                    else if (dquadratic < 0)
                    {
                        report += "| D < 0\n";
                        intersectionXYZ = null;
                        return null;
                    }
                    report += $"| A = {aquadratic}\n";
                    report += $"| B = {bquadratic}\n";
                    report += $"| C = {cquadratic}\n";
                    report += $"| D = {dquadratic}\n";
                    // With D forced to 0 both roots are equal, so both candidates are the same
                    // touching point.
                    double yy1 = (-bquadratic + Math.Sqrt(dquadratic)) / (2 * aquadratic);
                    double yy2 = (-bquadratic - Math.Sqrt(dquadratic)) / (2 * aquadratic);
                    double xx1 = startPointLine.X;
                    double xx2 = startPointLine.X;

                    // Candidates take the arc start's Z, because the solve is in XY only.
                    intersection1 = new XYZ(xx1, yy1, startPointArc.Z);
                    intersection2 = new XYZ(xx2, yy2, startPointArc.Z);

                    // These are squared XY distances from each candidate to each arc end. The
                    // candidate closest to any arc endpoint is kept, and the arc's angular span
                    // and the line's extent are not checked.
                    double l11 = (intersection1.X - startPointArc.X) * (intersection1.X - startPointArc.X) + (intersection1.Y - startPointArc.Y) * (intersection1.Y - startPointArc.Y);
                    double l22 = (intersection2.X - startPointArc.X) * (intersection2.X - startPointArc.X) + (intersection2.Y - startPointArc.Y) * (intersection2.Y - startPointArc.Y);
                    double l3 = (intersection1.X - endPointArc.X) * (intersection1.X - endPointArc.X) + (intersection1.Y - endPointArc.Y) * (intersection1.Y - endPointArc.Y);
                    double l4 = (intersection2.X - endPointArc.X) * (intersection2.X - endPointArc.X) + (intersection2.Y - endPointArc.Y) * (intersection2.Y - endPointArc.Y);


                    // min is one of the four values, so exact Equals is reliable here. If several
                    // values tie, the later if statements override the earlier ones.
                    double min = Math.Min(Math.Min(l11, l22), Math.Min(l3, l4));
                    if (min.Equals(l11)) intersectionXYZ = intersection1;
                    if (min.Equals(l22)) intersectionXYZ = intersection2;
                    if (min.Equals(l3)) intersectionXYZ = intersection1;
                    if (min.Equals(l4)) intersectionXYZ = intersection2;
                    // When D was set to 0 both candidates coincide, and the first is returned.
                    if (dquadratic.Equals(0))
                    {
                        intersectionXYZ = intersection1;
                    }
                    return intersectionXYZ;
                }
                // A horizontal line y = b (slope k = 0) gives x² - 2·x1·x + ((b - y1)² + x1² - r²)
                // = 0; the roots are X values and Y is b for both.
                if ((startPointLine.Y - endPointLine.Y) * (startPointLine.Y - endPointLine.Y) < 0.0001)
                {
                    report += "- k = 0\n";
                    double k = 0;
                    double b = startPointLine.Y;
                    aquadratic = 1;
                    bquadratic = -2 * x1;
                    cquadratic = ((b - y1) * (b - y1)) + (x1 * x1) - (r * r);
                    dquadratic = (bquadratic * bquadratic) - 4 * aquadratic * cquadratic;
                    if ((dquadratic * dquadratic) < 0.00001)
                    {
                        report += "- D = 0\n";
                        dquadratic = 0;
                    }
                    else if (dquadratic < 0)
                    {
                        report += "- D < 0\n";
                        intersectionXYZ = null;
                        return null;
                    }
                    report += $"- A = {aquadratic}\n";
                    report += $"- B = {bquadratic}\n";
                    report += $"- C = {cquadratic}\n";
                    report += $"- D = {dquadratic}\n";
                    // The discriminant handling, candidate building and choice of the candidate
                    // nearest an arc end follow the vertical branch exactly.
                    double xx1 = (-bquadratic + Math.Sqrt(dquadratic)) / (2 * aquadratic);
                    double yy1 = k * xx1 + b;
                    double xx2 = (-bquadratic - Math.Sqrt(dquadratic)) / (2 * aquadratic);
                    double yy2 = k * xx2 + b;

                    intersection1 = new XYZ(xx1, yy1, startPointArc.Z); ;
                    intersection2 = new XYZ(xx2, yy2, startPointArc.Z);

                    double l11 = (intersection1.X - startPointArc.X) * (intersection1.X - startPointArc.X) + (intersection1.Y - startPointArc.Y) * (intersection1.Y - startPointArc.Y);
                    double l22 = (intersection2.X - startPointArc.X) * (intersection2.X - startPointArc.X) + (intersection2.Y - startPointArc.Y) * (intersection2.Y - startPointArc.Y);
                    double l3 = (intersection1.X - endPointArc.X) * (intersection1.X - endPointArc.X) + (intersection1.Y - endPointArc.Y) * (intersection1.Y - endPointArc.Y);
                    double l4 = (intersection2.X - endPointArc.X) * (intersection2.X - endPointArc.X) + (intersection2.Y - endPointArc.Y) * (intersection2.Y - endPointArc.Y);


                    double min = Math.Min(Math.Min(l11, l22), Math.Min(l3, l4));
                    if (min.Equals(l11)) intersectionXYZ = intersection1;
                    if (min.Equals(l22)) intersectionXYZ = intersection2;
                    if (min.Equals(l3)) intersectionXYZ = intersection1;
                    if (min.Equals(l4)) intersectionXYZ = intersection2;
                    if (dquadratic.Equals(0))
                    {
                        intersectionXYZ = intersection1;
                    }
                    return intersectionXYZ;
                }
                // The vertical branch has already returned, so the X difference here is not near
                // zero. Putting y = kx + b into the circle gives (k²+1)x² + (2k(b-y1) - 2x1)x +
                // ((b-y1)² + x1² - r²) = 0.
                double linearCoefficientLine = (startPointLine.Y - endPointLine.Y) / (startPointLine.X - endPointLine.X);
                double intercept = startPointLine.Y - linearCoefficientLine * startPointLine.X;
                // Example: centre (0,0), r=5, line y = x (k=1, b=0): A=2, B=0, C=-25, D=200, x =
                // ±sqrt(200)/4 ≈ ±3.54, candidates (3.54, 3.54) and (-3.54, -3.54).
                aquadratic = linearCoefficientLine * linearCoefficientLine + 1;
                bquadratic = 2 * linearCoefficientLine * (intercept - y1) - 2 * x1;
                cquadratic = ((intercept - y1) * (intercept - y1)) + (x1 * x1) - (r * r);
                dquadratic = (bquadratic * bquadratic) - 4 * aquadratic * cquadratic;
                // The same tangency tolerance and early null return as in the vertical and
                // horizontal branches apply.
                if ((dquadratic * dquadratic) < 0.00001)
                {
                    report += "/ D = 0\n";
                    dquadratic = 0;
                }
                else if (dquadratic < 0)
                {
                    report += "/ D < 0\n";
                    intersectionXYZ = null;
                    return null;
                }
                report += $"/ A = {aquadratic}\n";
                report += $"/ B = {bquadratic}\n";
                report += $"/ C = {cquadratic}\n";
                report += $"/ D = {dquadratic}\n";
                // Each root is put back into y = kx + b to get its Y.
                double x11 = (-bquadratic + Math.Sqrt(dquadratic)) / (2 * aquadratic);
                double y11 = linearCoefficientLine * x11 + intercept;
                double x22 = (-bquadratic - Math.Sqrt(dquadratic)) / (2 * aquadratic);
                double y22 = linearCoefficientLine * x22 + intercept;

                intersection1 = new XYZ(x11, y11, startPointArc.Z); ;
                intersection2 = new XYZ(x22, y22, startPointArc.Z);


                double l111 = (intersection1.X - startPointArc.X) * (intersection1.X - startPointArc.X) + (intersection1.Y - startPointArc.Y) * (intersection1.Y - startPointArc.Y);
                double l222 = (intersection2.X - startPointArc.X) * (intersection2.X - startPointArc.X) + (intersection2.Y - startPointArc.Y) * (intersection2.Y - startPointArc.Y);
                double l33 = (intersection1.X - endPointArc.X) * (intersection1.X - endPointArc.X) + (intersection1.Y - endPointArc.Y) * (intersection1.Y - endPointArc.Y);
                double l44 = (intersection2.X - endPointArc.X) * (intersection2.X - endPointArc.X) + (intersection2.Y - endPointArc.Y) * (intersection2.Y - endPointArc.Y);


                // The same nearest-to-an-arc-end selection is used: exact ties go to the last
                // matching if, and a zero discriminant returns the first candidate.
                double minv = Math.Min(Math.Min(l111, l222), Math.Min(l33, l44));
                if (minv.Equals(l111)) intersectionXYZ = intersection1;
                if (minv.Equals(l222)) intersectionXYZ = intersection2;
                if (minv.Equals(l33)) intersectionXYZ = intersection1;
                if (minv.Equals(l44)) intersectionXYZ = intersection2;
                if (dquadratic.Equals(0))
                {
                    intersectionXYZ = intersection1;
                }
                return intersectionXYZ;

            }
            else if (curve1 is Line && curve2 is Arc)
            {
                // This mirrors the Arc/Line branch with the operands swapped, so the same arc and
                // line give the same point. Only the report's header differs.
                Line line = (Line)curve1;
                Arc arc = (Arc)curve2;
                XYZ startPointArc = arc.GetEndPoint(0);
                XYZ endPointArc = arc.GetEndPoint(1);
                XYZ startPointLine = line.GetEndPoint(0);
                XYZ endPointLine = line.GetEndPoint(1);
                // The endpoints are reordered by ascending X, as in the Arc/Line branch.
                if (startPointLine.X < endPointLine.X)
                {
                    startPointLine = line.GetEndPoint(0);
                    endPointLine = line.GetEndPoint(1);
                }
                else
                {
                    startPointLine = line.GetEndPoint(1);
                    endPointLine = line.GetEndPoint(0);
                }
                XYZ center = arc.Center;
                double x1 = center.X;
                double y1 = center.Y;
                double r = arc.Radius;
                XYZ intersection1 = null;
                XYZ intersection2 = null;
                double aquadratic = 1;
                double bquadratic = 0.0;
                double cquadratic = 0.0;
                double dquadratic = 0.0;

                report = "\nLine/ Arc\n";
                // For a vertical line the quadratic is solved for Y at the line's X, with the same
                // tangency tolerance.
                if ((startPointLine.X - endPointLine.X) * (startPointLine.X - endPointLine.X) < 0.0001)
                {
                    aquadratic = 1;
                    bquadratic = -2 * y1;
                    cquadratic = (y1 * y1) - (r * r) + (startPointLine.X * startPointLine.X) - 2 * startPointLine.X * x1 + (x1 * x1);
                    dquadratic = (bquadratic * bquadratic) - 4 * aquadratic * cquadratic;
                    if ((dquadratic * dquadratic) < 0.00001)
                    {
                        report += "| D = 0\n";
                        dquadratic = 0;
                    }
                    else if (dquadratic < 0)
                    {
                        report += "| D < 0\n";
                        intersectionXYZ = null;
                        return null;
                    }
                    report += $"| A = {aquadratic}\n";
                    report += $"| B = {bquadratic}\n";
                    report += $"| C = {cquadratic}\n";
                    report += $"| D = {dquadratic}\n";
                    double yy1 = (-bquadratic + Math.Sqrt(dquadratic)) / (2 * aquadratic);
                    double yy2 = (-bquadratic - Math.Sqrt(dquadratic)) / (2 * aquadratic);
                    double xx1 = startPointLine.X;
                    double xx2 = startPointLine.X;

                    intersection1 = new XYZ(xx1, yy1, startPointArc.Z); ;
                    intersection2 = new XYZ(xx2, yy2, startPointArc.Z);

                    double l11 = (intersection1.X - startPointArc.X) * (intersection1.X - startPointArc.X) + (intersection1.Y - startPointArc.Y) * (intersection1.Y - startPointArc.Y);
                    double l22 = (intersection2.X - startPointArc.X) * (intersection2.X - startPointArc.X) + (intersection2.Y - startPointArc.Y) * (intersection2.Y - startPointArc.Y);
                    double l3 = (intersection1.X - endPointArc.X) * (intersection1.X - endPointArc.X) + (intersection1.Y - endPointArc.Y) * (intersection1.Y - endPointArc.Y);
                    double l4 = (intersection2.X - endPointArc.X) * (intersection2.X - endPointArc.X) + (intersection2.Y - endPointArc.Y) * (intersection2.Y - endPointArc.Y);


                    double min = Math.Min(Math.Min(l11, l22), Math.Min(l3, l4));
                    if (min.Equals(l11)) intersectionXYZ = intersection1;
                    if (min.Equals(l22)) intersectionXYZ = intersection2;
                    if (min.Equals(l3)) intersectionXYZ = intersection1;
                    if (min.Equals(l4)) intersectionXYZ = intersection2;
                    if (dquadratic.Equals(0))
                    {
                        intersectionXYZ = intersection1;
                    }
                    return intersectionXYZ;
                }
                // For a horizontal line the quadratic is solved for X, and Y is fixed at the
                // line's height.
                if ((startPointLine.Y - endPointLine.Y) * (startPointLine.Y - endPointLine.Y) < 0.0001)
                {
                    report += "- k = 0\n";
                    double k = 0;
                    double b = startPointLine.Y;
                    aquadratic = 1;
                    bquadratic = -2 * x1;
                    cquadratic = ((b - y1) * (b - y1)) + (x1 * x1) - (r * r);
                    dquadratic = (bquadratic * bquadratic) - 4 * aquadratic * cquadratic;
                    if ((dquadratic * dquadratic) < 0.00001)
                    {
                        report += "- D = 0\n";
                        dquadratic = 0;
                    }
                    else if (dquadratic < 0)
                    {
                        report += "- D < 0\n";
                        intersectionXYZ = null;
                        return null;
                    }
                    report += $"- A = {aquadratic}\n";
                    report += $"- B = {bquadratic}\n";
                    report += $"- C = {cquadratic}\n";
                    report += $"- D = {dquadratic}\n";
                    double xx1 = (-bquadratic + Math.Sqrt(dquadratic)) / (2 * aquadratic);
                    double yy1 = k * xx1 + b;
                    double xx2 = (-bquadratic - Math.Sqrt(dquadratic)) / (2 * aquadratic);
                    double yy2 = k * xx2 + b;
                    intersection1 = new XYZ(xx1, yy1, startPointArc.Z); ;
                    intersection2 = new XYZ(xx2, yy2, startPointArc.Z);

                    double l11 = (intersection1.X - startPointArc.X) * (intersection1.X - startPointArc.X) + (intersection1.Y - startPointArc.Y) * (intersection1.Y - startPointArc.Y);
                    double l22 = (intersection2.X - startPointArc.X) * (intersection2.X - startPointArc.X) + (intersection2.Y - startPointArc.Y) * (intersection2.Y - startPointArc.Y);
                    double l3 = (intersection1.X - endPointArc.X) * (intersection1.X - endPointArc.X) + (intersection1.Y - endPointArc.Y) * (intersection1.Y - endPointArc.Y);
                    double l4 = (intersection2.X - endPointArc.X) * (intersection2.X - endPointArc.X) + (intersection2.Y - endPointArc.Y) * (intersection2.Y - endPointArc.Y);


                    double min = Math.Min(Math.Min(l11, l22), Math.Min(l3, l4));
                    if (min.Equals(l11)) intersectionXYZ = intersection1;
                    if (min.Equals(l22)) intersectionXYZ = intersection2;
                    if (min.Equals(l3)) intersectionXYZ = intersection1;
                    if (min.Equals(l4)) intersectionXYZ = intersection2;
                    if (dquadratic.Equals(0))
                    {
                        intersectionXYZ = intersection1;
                    }
                    return intersectionXYZ;
                }
                // For a sloped line the quadratic is solved for X; the vertical case has already
                // returned, so the slope's denominator is not near zero.
                double linearCoefficientLine = (startPointLine.Y - endPointLine.Y) / (startPointLine.X - endPointLine.X);
                double intercept = startPointLine.Y - linearCoefficientLine * startPointLine.X;
                aquadratic = linearCoefficientLine * linearCoefficientLine + 1;
                bquadratic = 2 * linearCoefficientLine * (intercept - y1) - 2 * x1;
                cquadratic = ((intercept - y1) * (intercept - y1)) + (x1 * x1) - (r * r);
                dquadratic = (bquadratic * bquadratic) - 4 * aquadratic * cquadratic;
                if ((dquadratic * dquadratic) < 0.00001)
                {
                    report += "/ D = 0\n";
                    dquadratic = 0;
                }
                else if (dquadratic < 0)
                {
                    report += "/ D < 0\n";
                    intersectionXYZ = null;
                    return null;
                }
                report += $"/ A = {aquadratic}\n";
                report += $"/ B = {bquadratic}\n";
                report += $"/ C = {cquadratic}\n";
                report += $"/ D = {dquadratic}\n";
                double x11 = (-bquadratic + Math.Sqrt(dquadratic)) / (2 * aquadratic);
                double y11 = linearCoefficientLine * x11 + intercept;
                double x22 = (-bquadratic - Math.Sqrt(dquadratic)) / (2 * aquadratic);
                double y22 = linearCoefficientLine * x22 + intercept;
                intersection1 = new XYZ(x11, y11, startPointArc.Z); ;
                intersection2 = new XYZ(x22, y22, startPointArc.Z);


                double l111 = (intersection1.X - startPointArc.X) * (intersection1.X - startPointArc.X) + (intersection1.Y - startPointArc.Y) * (intersection1.Y - startPointArc.Y);
                double l222 = (intersection2.X - startPointArc.X) * (intersection2.X - startPointArc.X) + (intersection2.Y - startPointArc.Y) * (intersection2.Y - startPointArc.Y);
                double l33 = (intersection1.X - endPointArc.X) * (intersection1.X - endPointArc.X) + (intersection1.Y - endPointArc.Y) * (intersection1.Y - endPointArc.Y);
                double l44 = (intersection2.X - endPointArc.X) * (intersection2.X - endPointArc.X) + (intersection2.Y - endPointArc.Y) * (intersection2.Y - endPointArc.Y);


                // The kept candidate is the one nearest either end of the arc, with the same tie
                // and tangency rules as the Arc/Line branch.
                double minv = Math.Min(Math.Min(l111, l222), Math.Min(l33, l44));
                if (minv.Equals(l111)) intersectionXYZ = intersection1;
                if (minv.Equals(l222)) intersectionXYZ = intersection2;
                if (minv.Equals(l33)) intersectionXYZ = intersection1;
                if (minv.Equals(l44)) intersectionXYZ = intersection2;
                if (dquadratic.Equals(0))
                {
                    intersectionXYZ = intersection1;
                }
                return intersectionXYZ;
            }
            // The Line/Line and Arc/Arc branches end here, with null when no case matched.
            // Unsupported curve types also end here, with null and an empty report.
            return intersectionXYZ;
        }

        /// <summary>
        /// Returns an angle in radians from Math.Acos, between 0 and π. Each direction from the
        /// centre is written as (1, m) with m = (pY - cY)/(cX - pX), and m is computed the same way
        /// for both points. So a point to the left of the centre and one to the right on the same
        /// line give 0, not π.
        /// </summary>
        public static double AngleBetween(XYZ center, XYZ point1, XYZ point2)
        {
            double angle = 0.0;
            // Coincident points give 0, tested in 3D within 0.0001.
            if (point1.DistanceTo(point2) < 0.0001) return angle = 0;
            // When both points share the centre's X (within 0.01), both directions are vertical
            // and the angle is 0.
            if ((center.X - point1.X) * (center.X - point1.X) < 0.0001 && (center.X - point2.X) * (center.X - point2.X) < 0.0001) return angle = 0;
            // When only one point shares center's X, that point's slope cannot be computed. Its
            // direction vector is set to (0,1) and only the other point's slope is used.
            if ((center.X - point1.X) * (center.X - point1.X) < 0.0001)
            {
                // Here cos = m2 / sqrt(1 + m2²). Example: centre (0,0), point2 (1,-1): m2 =
                // -1/(0-1) = 1, cos = 1/√2, angle π/4.
                double leadingCoefficientLine1Line2 = (point2.Y - center.Y) / (center.X - point2.X);
                double a = 0.0;
                double a2 = 1.0;
                double b = 1.0;
                double by = leadingCoefficientLine1Line2 * a2;
                angle = Math.Acos((a * a2 + b * by) / (Math.Sqrt(a * a + b * b) * Math.Sqrt(a2 * a2 + by * by)));
            }
            else if ((center.X - point2.X) * (center.X - point2.X) < 0.0001)
            {
                // This is the mirror case, with point2 vertical and direction (0,1); the formula
                // is the same with m1.
                double leadingCoefficientLine1Line1 = (point1.Y - center.Y) / (center.X - point1.X);
                double b1 = 1.0;
                double b2 = 0.0;
                double bx = leadingCoefficientLine1Line1 * b1;
                double b = 1.0;
                angle = Math.Acos((b1 * b2 + bx * b) / (Math.Sqrt(b1 * b1 + bx * bx) * Math.Sqrt(b2 * b2 + b * b)));
            }
            else
            {
                // Here cos = (1 + m1·m2) / (sqrt(1+m1²)·sqrt(1+m2²)). Example: centre (0,0),
                // point1 (1,0) gives m1=0; point2 (1,1) gives m2 = 1/(0-1) = -1; cos = 1/√2, angle
                // π/4.
                double leadingCoefficientLine1Line1 = (point1.Y - center.Y) / (center.X - point1.X);
                double leadingCoefficientLine1Line2 = (point2.Y - center.Y) / (center.X - point2.X);
                double a1 = 1.0;
                double a2 = 1.0;
                double ax = leadingCoefficientLine1Line1 * a1;
                double bx = leadingCoefficientLine1Line2 * a2;
                angle = Math.Acos((a1 * a2 + ax * bx) / (Math.Sqrt(a1 * a1 + ax * ax) * Math.Sqrt(a2 * a2 + bx * bx)));
            }
            // The result stays 0.0 only through the early returns; each branch overwrites it.
            return angle;
        }

        /// <summary>
        /// Collects every point where the line meets any curve of the loops, using Revit's own
        /// Curve.Intersect, so arcs are handled exactly and no Z flattening is done.
        /// </summary>
        public static XYZ[] Intersections(Line line, IEnumerable<CurveLoop> loops)
        {
            XYZ startPointLine = line.GetEndPoint(0);
            XYZ endPointLine = line.GetEndPoint(1);

            List<XYZ> intersectionPoints = new List<XYZ>();

            List<Curve> listOfCurves = new List<Curve>();
            // All loop curves are gathered into one list, in loop order and in curve order within
            // each loop.
            foreach (var loop in loops)
            {
                foreach (var item in loop)
                {
                    listOfCurves.Add(item);
                }
            }

            List<XYZ> intersects = new List<XYZ>();
            foreach (Autodesk.Revit.DB.Curve curve in listOfCurves)
            {
                XYZ startPointSite = curve.GetEndPoint(0);
                XYZ endPointSite = curve.GetEndPoint(1);

                // Only non-Disjoint results are read. A result with no IntersectionResult array,
                // or an empty one, adds nothing.
                SetComparisonResult results = line.Intersect(curve, out var intersectResultArray);

                if (results != SetComparisonResult.Disjoint)
                {
                    // Each IntersectionResult adds its XYZPoint, and null points are skipped.
                    if (intersectResultArray != null && !intersectResultArray.IsEmpty)
                    {
                        foreach (IntersectionResult iResult in intersectResultArray)
                        {
                            var intersectionPoint = iResult.XYZPoint;
                            if (intersectionPoint != null) intersects.Add(intersectionPoint);
                        }
                    }
                }
            }
            // LINQ's OrderBy is a stable sort, so these three passes leave the points ordered by
            // Z, then by Y, then by X.
            intersects = intersects.OrderBy(point => point.X).ToList();
            intersects = intersects.OrderBy(point => point.Y).ToList();
            intersects = intersects.OrderBy(point => point.Z).ToList();

            // No deduplication is done here, so a hit on a vertex shared by two adjacent loop
            // curves can appear once for each of those curves.
            foreach (var ips in intersects)
            {
                intersectionPoints.Add(ips);
            }
            XYZ[] pts = intersectionPoints.ToArray();
            return pts;


        }

        /// <summary>
        /// Runs the same solve as the Line/Line branch of the curve-pair Intersection, with the
        /// same order of cases and tolerances, on two lines given by their end points. The lines
        /// are treated as unbounded, and the computed point takes Z from startPoint1.
        /// </summary>
        public static XYZ Intersection(XYZ startPoint1, XYZ endPoint1, XYZ startPoint2, XYZ endPoint2, out string report)
        {
            XYZ intersectionXYZ = null;
            report = string.Empty;

            XYZ startPoint11 = startPoint1;
            XYZ endPoint11 = endPoint1;
            XYZ startPoint22 = startPoint2;
            XYZ endPoint22 = endPoint2;

            XYZ leadingCoefficientLine1 = endPoint11 - startPoint11;
            XYZ leadingCoefficientLine2 = endPoint22 - startPoint22;
            XYZ r = startPoint22 - startPoint11;
            report = "\nLine / Line\n";
            // w is found by Cramer's rule in XY, as in the curve version; it is read only in the
            // final general branch.
            double w = (leadingCoefficientLine2.X * r.Y - leadingCoefficientLine2.Y * r.X) / (leadingCoefficientLine2.X * leadingCoefficientLine1.Y - leadingCoefficientLine2.Y * leadingCoefficientLine1.X);

            // A shared endpoint (3D distance under 0.00001) takes precedence over every other case
            // and returns that exact point.
            if (startPoint11.DistanceTo(endPoint22) < 0.00001)
            {
                intersectionXYZ = startPoint11;
                report += "p = p1\n";
            }
            else if (startPoint22.DistanceTo(endPoint11) < 0.00001)
            {
                intersectionXYZ = startPoint22;
                report += "p = p2\n";
            }
            else if ((startPoint11.X - endPoint11.X) * (startPoint11.X - endPoint11.X) < 0.00001 && (startPoint22.X - endPoint22.X) * (startPoint22.X - endPoint22.X) < 0.00001)
            {
                // Both lines are vertical: only X values are compared, within 0.01, and a match on
                // line2's start overrides a match on line1's start.
                report += "|| lines \n";
                if ((startPoint11.X - endPoint22.X) * (startPoint11.X - endPoint22.X) < 0.0001)
                {
                    intersectionXYZ = startPoint11;
                    report += "p = p1\n";
                }
                if ((startPoint22.X - endPoint11.X) * (startPoint22.X - endPoint11.X) < 0.0001)
                {
                    intersectionXYZ = startPoint22;
                    report += "p = p2\n";
                }
            }

            else if ((startPoint11.Y - endPoint11.Y) * (startPoint11.Y - endPoint11.Y) < 0.00001 && (startPoint22.Y - endPoint22.Y) * (startPoint22.Y - endPoint22.Y) < 0.00001)
            {
                // Both lines are horizontal: this is the same rule as the vertical case, applied
                // to Y.
                report += "= lines \n";

                if ((startPoint11.Y - endPoint22.Y) * (startPoint11.Y - endPoint22.Y) < 0.0001)
                {
                    try
                    {
                        intersectionXYZ = startPoint11;
                    }
                    catch (Exception ex) { report += $"{ex}\n"; }
                }
                if ((startPoint22.Y - endPoint11.Y) * (startPoint22.Y - endPoint11.Y) < 0.0001)
                {
                    try
                    {
                        intersectionXYZ = startPoint22;
                    }
                    catch (Exception ex) { report += $"{ex}\n"; }
                }
            }

            else if ((leadingCoefficientLine2.X * leadingCoefficientLine1.Y - leadingCoefficientLine2.Y * leadingCoefficientLine1.X) * (leadingCoefficientLine2.X * leadingCoefficientLine1.Y - leadingCoefficientLine2.Y * leadingCoefficientLine1.X) < 0.00001)
            {
            }
            else
            {
                // General case: the point on line1 at parameter w, possibly outside either
                // segment, with Z from startPoint1.
                report += "/ lines расчет\n";
                double ifX = startPoint11.X + w * leadingCoefficientLine1.X;
                double ifY = startPoint11.Y + w * leadingCoefficientLine1.Y;
                intersectionXYZ = new XYZ(ifX, ifY, startPoint11.Z);
                report += $"p = {intersectionXYZ}\n";
            }

            return intersectionXYZ;
        }

        /// <summary>
        /// Returns the points where the segment from startPoint to endPoint crosses the loop curves
        /// in XY, using each curve's end points as a straight chord. If fewer than two usable
        /// crossings remain, it returns the segment's own end points.
        /// </summary>
        public static XYZ[] Intersections(XYZ startPoint, XYZ endPoint, IEnumerable<CurveLoop> loops)
        {
            List<XYZ> intersectionPoints = new List<XYZ>();
            // These two end points are the fallback result. Every path that does not return the
            // computed crossings returns them.
            intersectionPoints.Add(startPoint);
            intersectionPoints.Add(endPoint);

            // All loop curves are gathered in loop order; the pairing check further down uses this
            // same list.
            List<Curve> listOfCurves = new List<Curve>();
            foreach (var loop in loops)
            {
                foreach (var item in loop)
                {
                    listOfCurves.Add(item);
                }
            }

            List<XYZ> intersects = new List<XYZ>();
            foreach (Autodesk.Revit.DB.Curve curve in listOfCurves)
            {
                XYZ startPointSite = curve.GetEndPoint(0);
                XYZ endPointSite = curve.GetEndPoint(1);

                // The loop curve's end points are moved to the segment's Z, so the XY solve and
                // the distance tests below all work in one plane. An arc is used as the chord
                // between its ends.
                XYZ startPointSite2 = new XYZ(startPointSite.X, startPointSite.Y, startPoint.Z);
                XYZ endPointSite2 = new XYZ(endPointSite.X, endPointSite.Y, startPoint.Z);

                try
                {
                    // The solve treats both lines as unbounded, so its result must still be tested
                    // against the loop curve. A failure is logged and skips this curve only.
                    XYZ intersect = Make4Me.Intersection(startPoint, endPoint, startPointSite2, endPointSite2, out string report);
                    if (intersect != null)
                    {
                        // A point P lies on segment AB when |PA| + |PB| equals |AB|; the square
                        // root of the square is just the absolute difference. Example: A(0,0),
                        // B(4,0): P(1,0) gives 1+3=4 and is kept, while P(5,0) gives 5+1=6, a
                        // difference of 2, and is rejected.
                        double compareDistancePointToSite = intersect.DistanceTo(startPointSite2) + intersect.DistanceTo(endPointSite2);
                        double lengthSite = startPointSite2.DistanceTo(endPointSite2);
                        double difference = Math.Sqrt((lengthSite - compareDistancePointToSite) * (lengthSite - compareDistancePointToSite));
                        if (difference < 0.001)
                        {
                            // Hits within 0.001 of an earlier one are dropped, so a crossing at a
                            // vertex shared by two loop curves is counted once. Only the loop
                            // curve's extent is tested, not the input segment's.
                            if (IsValidPoint(intersect, intersects))
                            {
                                intersects.Add(intersect);
                            }
                        }
                    }
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString()); }
            }

            // With a stable sort the points end up ordered by Y, and by X where Y is equal.
            intersects = intersects.OrderBy(point => point.X).ToList();
            intersects = intersects.OrderBy(point => point.Y).ToList();

            XYZ[] pts;
            // Exactly two crossings are returned as they are. Zero or one crossing falls through
            // to the segment's end points.
            if (intersects.Count == 2)
            {
                pts = intersects.ToArray();
            }
            else if (intersects.Count > 2)
            {
                // Each point is passed to AppMain.LoggerShow as text, from Print().
                AppMain.LoggerShow("intersectionPoints: " + intersects.Count.ToString());
                foreach (var ips in intersects)
                {
                    AppMain.LoggerShow(ips.Print());
                }

                List<XYZ> validPoints = new List<XYZ>();
                // Each neighbouring pair in sorted order is kept unless IsValidPoints finds a loop
                // curve whose two ends are that pair, i.e. the pair runs along a loop edge.
                // Example: sorted hits A, B, C with B and C the ends of one curve: (A,B) is kept,
                // (B,C) is dropped, and validPoints becomes [A, B].
                for (int i = 1; i < intersects.Count; i++)
                {
                    if (IsValidPoints(intersects[i - 1], intersects[i], listOfCurves))
                    {
                        validPoints.Add(intersects[i - 1]);
                        validPoints.Add(intersects[i]);
                    }
                }

                AppMain.LoggerShow("validPoints: " + validPoints.Count.ToString());
                foreach (var ips in validPoints)
                {
                    AppMain.LoggerShow(ips.Print());
                }
                // If no pair survived, validPoints is empty and the segment's own end points are
                // returned.
                if (validPoints.Count > 1)
                {
                    List<XYZ> trueValidPoints = new List<XYZ>();

                    // A point shared by two kept neighbouring pairs was added twice, so repeats
                    // within 0.001 are removed here. The order of first appearance is kept.
                    foreach (var point in validPoints)
                    {
                        if (IsValidPoint(point, trueValidPoints))
                        {
                            trueValidPoints.Add(point);
                        }
                    }

                    AppMain.LoggerShow("trueValidPoints: " + trueValidPoints.Count.ToString());
                    foreach (var ips in trueValidPoints)
                    {
                        AppMain.LoggerShow(ips.Print());
                    }

                    // This result can hold any number of points from two upward, so callers cannot
                    // assume exactly two.
                    pts = trueValidPoints.ToArray();
                }
                else pts = intersectionPoints.ToArray();
            }
            else pts = intersectionPoints.ToArray();

            return pts;
        }

        /// <summary>
        /// Returns true as soon as any point is within 0.001 in 3D of the given one, and false for
        /// an empty sequence.
        /// </summary>
        private static bool findSamePoint(XYZ point, IEnumerable<XYZ> points)
        {
            foreach (XYZ checkPoint in points)
            {
                if (checkPoint.DistanceTo(point) < 0.001)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This is the inverse of that test: true only when no point is within 0.001 in 3D, so an
        /// empty sequence gives true. It is used to keep only the first of near-duplicate points.
        /// </summary>
        private static bool IsValidPoint(XYZ point, IEnumerable<XYZ> points)
        {
            foreach (XYZ curPoint in points)
            {
                if (curPoint.DistanceTo(point) < 0.001)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false when some curve's two end points match point1 and point2 in either order,
        /// and true otherwise, including when there are no curves.
        /// </summary>
        private static bool IsValidPoints(XYZ point1, XYZ point2, IEnumerable<Curve> curves)
        {
            foreach (Curve curve in curves)
            {
                // The curve's end points are moved to point1's Z, matching the flattening done
                // before the crossings were found.
                XYZ startPointCurr = new XYZ(curve.GetEndPoint(0).X, curve.GetEndPoint(0).Y, point1.Z);
                XYZ endPointCurr = new XYZ(curve.GetEndPoint(1).X, curve.GetEndPoint(1).Y, point1.Z);
                // The first point must match within 0.001, while the second is allowed 0.01.
                if (point1.DistanceTo(startPointCurr) < 0.001)
                {
                    if (point2.DistanceTo(endPointCurr) < 0.01)
                    {
                        return false;
                    }
                }
                // The reversed order is tested too, because a curve may run in either direction
                // relative to the sorted points.
                if (point2.DistanceTo(startPointCurr) < 0.001)
                {
                    if (point1.DistanceTo(endPointCurr) < 0.01)
                    {
                        return false;
                    }
                }
            }
            // No curve joins the two points directly, so the pair counts as a real span between
            // two separate crossings.
            return true;
        }
    }
}
