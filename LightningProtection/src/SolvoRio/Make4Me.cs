/*
 * Computes plane intersections between pairs of curves, the angle at a center between two points,
 * and the points where a straight axis crosses the edges of closed loops of Revit geometry. The
 * curve-pair Intersection works with X and Y only. The Z of each result is copied from one input
 * point. The out report collects a text trace of the case taken and of any quadratic's
 * coefficients. The first Intersections overload turns every loop edge into a chord at the axis
 * height and feeds it to the point-based Intersection, then filters and deduplicates the hits with
 * IsValidPoint and IsValidPoints; the Line overload relies on Revit's Curve.Intersect instead. All
 * methods are static and no state is shared between calls.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvoRio
{
  public static class Make4Me
  {
    // Определение точки пересечения линий, дуг и дуг с линиями
    public static XYZ Intersection(Curve curve1, Curve curve2, out string report)
    {
      // Dispatches on the runtime types of the two curves: Line/Line, Arc/Arc, Arc/Line and
      // Line/Arc each get a branch. Any other pair, for example one curve that is neither a Line
      // nor an Arc, reaches the final return with null and an empty report. The Arc/Line and
      // Line/Arc branches return early; the other two set crossPoint and fall through to the end.
      XYZ crossPoint = null;
      report = string.Empty;
      // I. Пересечение линия - линия
      if (curve1 is Line && curve2 is Line)
      {
        Curve line1 = (Curve)(Line)curve1;
        Line line2 = (Line)curve2;

        // Endpoint 0 is the start and 1 the end. The shared-endpoint tests below depend on this
        // order, since they only compare line1's start with line2's end and line2's start with
        // line1's end.
        XYZ point1 = line1.GetEndPoint(0);
        XYZ point2 = line1.GetEndPoint(1);

        XYZ point3 = line2.GetEndPoint(0);
        XYZ point4 = line2.GetEndPoint(1);

        // ab and cd are the direction vectors of the two segments, and ac runs from line1's start
        // to line2's start; only their X and Y parts are used.
        XYZ ab = point2 - point1;
        XYZ cd = point4 - point3;
        XYZ ac = point3 - point1;

        report = "\nLine / Line\n";

        // ua is the parameter along line1 (0 at point1, 1 at point2) where the two infinite lines
        // cross, from solving point1 + ua*ab = point3 + ub*cd. It is computed before any test, so
        // for parallel lines the denominator is zero and ua is infinite or NaN in double
        // arithmetic; only the last branch uses it, and that branch requires the denominator to be
        // away from zero. Example: (0,0)-(2,2) and (0,2)-(2,0) give ab=(2,2), cd=(2,-2), ac=(0,2),
        // so ua = 4/8 = 0.5 and the point is (1,1).
        double ua = (cd.X * ac.Y - cd.Y * ac.X) / (cd.X * ab.Y - cd.Y * ab.X);

        // Проверка - может линии имеют общую точку ?
        if (point1.DistanceTo(point4) < 0.00001)
        {
          crossPoint = point1;
          report += "p = p1\n";
        }
        else if (point3.DistanceTo(point2) < 0.00001)
        {
          crossPoint = point3;
          report += "p = p2\n";
        }

        // Линии параллельны осям координатной системы
        // Линии || X
        // point1.X = point2.X и
        // point3.X = point4.X
        else if (((point1.X - point2.X) * (point1.X - point2.X) < 0.00001) && 
                 ((point3.X - point4.X) * (point3.X - point4.X) < 0.00001))
        {
          // Reached when both segments have near-constant X, with each squared X difference under
          // 0.00001 (|dx| under about 0.0032), so they are parallel and only a touching end is
          // reported. Only X is compared, with |dx| under 0.01, so two such segments at the same X
          // give point1 or point3 whatever their Y extents. When both tests pass, point3 overrides
          // point1; when neither passes, the result stays null.
          report += "|| lines \n";

          if ((point1.X - point4.X) * (point1.X - point4.X) < 0.0001)
          {
            crossPoint = point1;
            report += "p = p1\n";
          }
          if ((point3.X - point2.X) * (point3.X - point2.X) < 0.0001)
          {
            crossPoint = point3;
            report += "p = p2\n";
          }
        }
        // Линии || Y
        // point1.Y = point2.Y и
        // point3.Y = point4.Y
        else if (((point1.Y - point2.Y) * (point1.Y - point2.Y) < 0.00001) && 
                 ((point3.Y - point4.Y) * (point3.Y - point4.Y) < 0.00001))
        {
          // Same rule for two near-horizontal segments: only Y is compared, point3 takes
          // precedence when both tests pass, and the X extents are never looked at.
          report += "= lines \n";

          if ((point1.Y - point4.Y) * (point1.Y - point4.Y) < 0.0001)
          {
            // Здесь может возникнуть ошибка - попробуй ка поработай с батей !
            try
            {
              crossPoint = point1;
            }
            catch (Exception ex)
            {
              report += string.Format("{0}\n", ex);
            }
          }
          if ((point3.Y - point2.Y) * (point3.Y - point2.Y) < 0.0001)
          {
            try
            {
              crossPoint = point3;
            }
            catch (Exception ex)
            {
              report += string.Format("{0}\n", ex);
            }
          }
        }

        // Обычный случай. Требуется расчетное определение координат.
        else if ((cd.X * ab.Y - cd.Y * ab.X) * (cd.X * ab.Y - cd.Y * ab.X) >= 0.00001)
        {
          // General case, entered when the squared cross product of the directions is at least
          // 0.00001; a vertical segment paired with a horizontal one also lands here. ua isn't
          // limited to 0..1, so the point can lie outside either segment, and Z is copied from
          // point1. Parallel lines that are not axis-aligned fail this test and leave null.
          report += "/ lines расчет\n";

          double resX = point1.X + ua * ab.X;
          double resY = point1.Y + ua * ab.Y;

          crossPoint = new XYZ(resX, resY, point1.Z);
          report += string.Format("p = {0}\n", crossPoint);
        }
      }
      // II. Пересечение дуга - дуга
      else if (curve1 is Arc && curve2 is Arc)
      {
        // The first two tests look for touching ends (arc1's end against arc2's start, then arc1's
        // start against arc2's end), each needing |dx| and |dy| under 0.01. Otherwise the full
        // circles through both arcs are intersected.
        Arc arc1 = (Arc)curve1;
        Arc arc2 = (Arc)curve2;

        XYZ a1 = arc1.GetEndPoint(0);
        XYZ a2 = arc1.GetEndPoint(1);

        XYZ b1 = arc2.GetEndPoint(0);
        XYZ b2 = arc2.GetEndPoint(1);

        XYZ a = arc1.Center;
        XYZ b = arc2.Center;

        double x1 = a.X;
        double y1 = a.Y;
        double ré1 = arc1.Radius;

        double x2 = b.X;
        double y2 = b.Y;
        double ré2 = arc2.Radius;

        XYZ ptr1 = null;
        XYZ ptr2 = null;

        report = "\nArc / Arc\n";

        if ((((a2 - b1).X) * (a2 - b1).X < 0.0001) && ((((a2 - b1).Y) * (a2 - b1).Y) < 0.0001))
        {
          // Так есть случаи когда при наложении столкновения не происходит из-за точности
          // округления дробной части в расчетах - примерно на 18-19 знаке а дистанция 2-3 миллиметра
          try
          {
            // arc2's start is returned rather than arc1's end; within the 0.01 tolerance the two
            // can differ slightly.
            crossPoint = b1;
          }
          catch (Exception ex)
          {
            report += string.Format("{0}\n", ex);
          }
        }
        else if (((((a1 - b2).X) * (a1 - b2).X) < 0.0001) && ((((a1 - b2).Y) * (a1 - b2).Y) < 0.0001))
        {
          // Для редких случаев с округлением дробной части
          try
          {
            // Here arc1's start is returned.
            crossPoint = a1;
          }
          catch (Exception ex)
          {
            report += string.Format("{0}\n", ex);
          }
        }
        // Обычный случай. Требуется определение координат
        else
        {
          report += "Arc / Arc: Непонятная ситуация \n";
          // d is the XY distance between the centers. The two empty branches below leave
          // crossPoint null in two cases. The first is coincident circles, with centers within
          // 0.01 and radii within 0.01. The second is circles too far apart (d > r1 + r2) or
          // nested (d < |r1 - r2|); concentric circles with different radii fall here.
          double d = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
          // 07-07-2015 Для окружностей с равными радиусами и находящихся в одной точке,
          // не возникают точки пересечения.
          // 12-07-2015 Так что проверка нужна по центрам окружностей с точностью до 0.001
          if ((d * d < 0.0001) && ((ré1 - ré2) * (ré1 - ré2) < 0.0001))
          {
          }
          // Детали с дугами r = 2 см и расстоянием между центрами в 20 см может и не пересекаться.
          // Так что нужна проверка d > (r1 + r2)* (r1 + r2), d <(r1-r2)*(r1-r2)
          else if ((d > (ré1 + ré2)) || ((d < Math.Abs(ré1 - ré2))))
          {
          }
          // Обычный случай - требуется расчетное определение координат
          else
          {
            report += "Arc / Arc: расчет \n";
            // l is the distance from center a, along the line of centers, to the chord joining the
            // two crossings, and h is half that chord, from r1² = l² + h². Example: centers (0,0)
            // and (2,0), both radii 2: d = 2, l = (4 - 4 + 4)/4 = 1, h = √3 ≈ 1.732. When the
            // circles just touch (d = r1 + r2), l equals r1 and h is 0.
            double l = (ré1 * ré1 - ré2 * ré2 + d * d) / (2 * d);
            double h = Math.Sqrt(ré1 * ré1 - l * l);
            // x is the chord's midpoint. The two crossings sit h away on either side of it,
            // perpendicular to the line of centers. Continuing the example, x = (1,0), ptr1 =
            // (1,-1.732) and ptr2 = (1,1.732).
            XYZ x = a + (l * (b - a)) / d;
            double resX1 = x.X + (h * (b.Y - a.Y)) / d;
            double resY1 = x.Y - (h * (b.X - a.X)) / d;
            double resX2 = x.X - (h * (b.Y - a.Y)) / d;
            double resY2 = x.Y + (h * (b.X - a.X)) / d;

            // ptr1 takes its Z from arc1's center and ptr2 from arc2's, so the two candidates can
            // differ in Z.
            ptr1 = new XYZ(resX1, resY1, a.Z);
            ptr2 = new XYZ(resX2, resY2, b.Z);


            // When arc1's end is nearer arc2's start than the reverse, the root nearer arc1's end
            // is returned. Otherwise the root nearer arc1's start is returned.
            if ((a2 - b1).GetLength() < (a1 - b2).GetLength())
            {
              // The comparisons are strict, so a tie goes to ptr2.
              if ((a2 - ptr1).GetLength() < (a2 - ptr2).GetLength())
              {
                crossPoint = ptr1;
              }
              else
              {
                crossPoint = ptr2;
              }
            }
            else if ((a1 - ptr1).GetLength() < (a1 - ptr2).GetLength())
            {
              crossPoint = ptr1;
            }
            else
            {
              crossPoint = ptr2;
            }
          }
        }
      }
      // III. Пересечение дуга - линия
      else if (curve1 is Arc && curve2 is Line)
      {
        // The full circle of the arc is intersected with the infinite line through the segment by
        // solving a quadratic, and the two roots are narrowed to one by how near they are to the
        // arc's endpoints. Neither the arc's sweep nor the segment's extent limits the roots.
        Arc arc = (Arc)curve1;
        Line line = (Line)curve2;

        report = "\nArc / Line\n";

        XYZ arc1 = arc.GetEndPoint(0);
        XYZ arc2 = arc.GetEndPoint(1);

        XYZ tempLine1 = line.GetEndPoint(0);
        XYZ tempLine2 = line.GetEndPoint(1);


        XYZ line1 = null;
        XYZ line2 = null;

        // Orders the endpoints so that line1 has the smaller X; on a tie the segment's end comes
        // first. The slope below doesn't depend on this order, and line1 only supplies the fixed X
        // or Y in the axis-aligned cases.
        if (tempLine1.X < tempLine2.X)
        {
          line1 = line.GetEndPoint(0);
          line2 = line.GetEndPoint(1);
        }
        else
        {
          line1 = line.GetEndPoint(1);
          line2 = line.GetEndPoint(0);
        }

        XYZ c = arc.Center;
        double x1 = c.X;
        double y1 = c.Y;
        double r = arc.Radius;

        XYZ ptr1 = null;
        XYZ ptr2 = null;

        // Окружность:
        // (x- x1)* (x - x1) + (y - y1) * (y - y1) = r * r
        // Вертикальная линия
        // x = x1; y = kx + b
        // y1 = kx1 + b
        double a;
        double k;
        // eclipse holds the linear coefficient B, as the report labels show. b is the constant
        // term C in the vertical case but the line's intercept in the sloped case, where c_1 holds
        // C.
        double eclipse;
        double b;
        double c_1;
        double d;
        double resultY1;
        double resultX2;
        double resultY2;
        double distanceFromPtr1ToArc1;
        double distanceFromPtr2ToArc1;
        double distanceFromPtr1ToArc2;
        double distanceFromPtr2ToArc2;


        // Линии || Y
        if (((line1.X - line2.X) * (line1.X - line2.X)) < 0.0001)
        {
          // For a vertical line x = X0 (X0 = line1.X), the circle gives y² - 2·y1·y + (y1² + (X0 -
          // x1)² - r²) = 0, so A = 1 and B = -2·y1, because the k term is zero. Example: center
          // (0,0), r = 5, line x = 3: B = 0, C = 9 - 25 = -16, D = 64, roots y = ±4.
          a = 1;
          k = 0;
          eclipse = 2 * k * (line1.X - x1) - 2 * y1;
          b = k * (line1.X - x1) * (line1.X - x1) + y1 * y1 - r * r + line1.X * line1.X - 2 * line1.X * x1 + x1 * x1;
          d = eclipse * eclipse - 4 * a * b;

          // A discriminant with |D| under about 0.0032 (D² < 0.00001) is snapped to 0 and treated
          // as a tangent, giving one repeated root. Only a clearly negative D counts as a miss,
          // and then null is returned with the report noting it.
          if (d * d < 0.00001)
          {
            report += "| D = 0\n";
            d = 0;
          }
          else if (d < 0)
          {
            report += "| D < 0\n";
            crossPoint = null;
            return null;
          }

          // The report records A, B, C and D; the leading character marks the branch: '|' for
          // vertical, '-' for horizontal, '/' for sloped.
          report += string.Format("| A = {0}\n", a);
          report += string.Format("| B = {0}\n", eclipse);
          report += string.Format("| C = {0}\n", b);
          report += string.Format("| D = {0}\n", d);

          resultY1 = (-eclipse + Math.Sqrt(d)) / (2 * a);
          resultY2 = (-eclipse - Math.Sqrt(d)) / (2 * a);

          // Both roots take their Z from the arc's start point.
          ptr1 = new XYZ(line1.X, resultY1, arc1.Z);
          ptr2 = new XYZ(line1.X, resultY2, arc1.Z);

          // These are squared XY distances from each root to each arc endpoint; squares are enough
          // for comparing.
          distanceFromPtr1ToArc1 = ((ptr1.X - arc1.X) * (ptr1.X - arc1.X)) + ((ptr1.Y - arc1.Y) * (ptr1.Y - arc1.Y));
          distanceFromPtr2ToArc1 = ((ptr2.X - arc1.X) * (ptr2.X - arc1.X)) + ((ptr2.Y - arc1.Y) * (ptr2.Y - arc1.Y));

          distanceFromPtr1ToArc2 = ((ptr1.X - arc2.X) * (ptr1.X - arc2.X)) + ((ptr1.Y - arc2.Y) * (ptr1.Y - arc2.Y));
          distanceFromPtr2ToArc2 = ((ptr2.X - arc2.X) * (ptr2.X - arc2.X)) + ((ptr2.Y - arc2.Y) * (ptr2.Y - arc2.Y));

          double minDistanceTemp;

          // The four ifs below run in order and each match overwrites the last, so the root
          // nearest either arc endpoint wins and, on a tie, the later test decides. With D = 0
          // both roots are equal and ptr1 is returned. Example: roots (3,4) and (3,-4), arc from
          // (4,-3) to (0,5): the squared distances are 50, 2, 10 and 90, the minimum 2 is ptr2 to
          // the start, so (3,-4) is returned.
          minDistanceTemp = Math.Min(Math.Min(distanceFromPtr1ToArc1, distanceFromPtr2ToArc1), Math.Min(distanceFromPtr1ToArc2, distanceFromPtr2ToArc2));

          if (minDistanceTemp.Equals(distanceFromPtr1ToArc1)) crossPoint = ptr1;
          if (minDistanceTemp.Equals(distanceFromPtr2ToArc1)) crossPoint = ptr2;
          if (minDistanceTemp.Equals(distanceFromPtr1ToArc2)) crossPoint = ptr1;
          if (minDistanceTemp.Equals(distanceFromPtr2ToArc2)) crossPoint = ptr2;
          if (d.Equals(0)) crossPoint = ptr1;

          return crossPoint;
        }
        // Горизонтальная линия
        // k = 0; y = y1; x = ax + b;
        if (((line1.Y - line2.Y) * (line1.Y - line2.Y)) < 0.0001)
        {
          // For a horizontal line y = Y0 (Y0 = line1.Y), the circle gives x² - 2·x1·x + ((Y0 -
          // y1)² + x1² - r²) = 0. This runs only after the vertical test failed, so a
          // near-zero-length segment is handled as vertical.
          report += "- k = 0\n";
          double k_1 = 0;
          double b_1 = line1.Y;
          double a_1 = 1;
          double b_2 = -2 * x1;
          double c_22 = (b_1 - y1) * (b_1 - y1) + x1 * x1 - r * r;
          double d_1 = b_2 * b_2 - 4 * a_1 * c_22;

          if (d_1 * d_1 < 0.00001)
          {
            report += "- D = 0\n";
            d_1 = 0;
          }
          else if (d_1 < 0)
          {
            report += "- D < 0\n";
            crossPoint = null;
            return null;
          }

          report += string.Format("- A = {0}\n", a_1);
          report += string.Format("- B = {0}\n", b_2);
          report += string.Format("- C = {0}\n", c_22);
          report += string.Format("- D = {0}\n", d_1);

          // Each root's Y is Y0, because k_1 is 0.
          double resultX1 = (-b_2 + Math.Sqrt(d_1)) / (2 * a_1);
          double resultY = k_1 * resultX1 + b_1;
          double resultX22 = (-b_2 - Math.Sqrt(d_1)) / (2 * a_1);
          resultY2 = k_1 * resultX22 + b_1;

          ptr1 = new XYZ(resultX1, resultY, arc1.Z);
          ptr2 = new XYZ(resultX22, resultY2, arc1.Z);

          // The root is chosen by the same rules as in the vertical case.
          double distanceFromPtr1ToArc1_2 = ((ptr1.X - arc1.X) * (ptr1.X - arc1.X)) + ((ptr1.Y - arc1.Y) * (ptr1.Y - arc1.Y));
          double distanceFromPtr2ToArc1_2 = ((ptr2.X - arc1.X) * (ptr2.X - arc1.X)) + ((ptr2.Y - arc1.Y) * (ptr2.Y - arc1.Y));

          double distanceFromPtr1ToArc2_2 = ((ptr1.X - arc2.X) * (ptr1.X - arc2.X)) + ((ptr1.Y - arc2.Y) * (ptr1.Y - arc2.Y));
          double distanceFromPtr2ToArc2_2 = ((ptr2.X - arc2.X) * (ptr2.X - arc2.X)) + ((ptr2.Y - arc2.Y) * (ptr2.Y - arc2.Y));

          double minDistanceTemp_2;

          minDistanceTemp_2 = Math.Min(Math.Min(distanceFromPtr1ToArc1_2, distanceFromPtr2ToArc1_2), Math.Min(distanceFromPtr1ToArc2_2, distanceFromPtr2ToArc2_2));

          if (minDistanceTemp_2.Equals(distanceFromPtr1ToArc1_2)) crossPoint = ptr1;
          if (minDistanceTemp_2.Equals(distanceFromPtr2ToArc1_2)) crossPoint = ptr2;
          if (minDistanceTemp_2.Equals(distanceFromPtr1ToArc2_2)) crossPoint = ptr1;
          if (minDistanceTemp_2.Equals(distanceFromPtr2ToArc2_2)) crossPoint = ptr2;
          if (d_1.Equals(0)) crossPoint = ptr1;

          return crossPoint;
        }
        // Sloped line y = k·x + b. The vertical branch has already returned for |dx| under 0.01,
        // so the slope never divides by zero. Substituting into the circle gives (k² + 1)x² +
        // (2k(b - y1) - 2x1)x + ((b - y1)² + x1² - r²) = 0. Example: center (0,0), r = 1, line y =
        // x: A = 2, B = 0, C = -1, D = 8, roots x = ±0.707.
        k = (line1.Y - line2.Y) / (line1.X - line2.X);
        b = line1.Y - k * line1.X;

        a = k * k + 1;
        eclipse = 2 * k * (b - y1) - 2 * x1;
        c_1 = (b - y1) * (b - y1) + x1 * x1 - r * r;
        d = eclipse * eclipse - 4 * a * c_1;

        if (d * d < 0.00001)
        {
          report += "/ D = 0\n";
          d = 0;
        }
        else if (d < 0)
        {
          report += "/ D < 0\n";
          crossPoint = null;
          return null;
        }

        report += string.Format("/ A = {0}\n", a);
        report += string.Format("/ B = {0}\n", eclipse);
        report += string.Format("/ C = {0}\n", c_1);
        report += string.Format("/ D = {0}\n", d);

        // Each root's Y is read back from the line equation.
        double resultX1_1 = (-eclipse + Math.Sqrt(d)) / (2 * a);
        double resultY1_1 = k * resultX1_1 + b;
        double resultX2_1 = (-eclipse - Math.Sqrt(d)) / (2 * a);
        double resultY2_1 = k * resultX2_1 + b;

        ptr1 = new XYZ(resultX1_1, resultY1_1, arc1.Z);
        ptr2 = new XYZ(resultX2_1, resultY2_1, arc1.Z);

        // The root is chosen by the same nearest-endpoint rules, and the later test wins on ties.
        distanceFromPtr1ToArc1 = ((ptr1.X - arc1.X) * (ptr1.X - arc1.X)) + ((ptr1.Y - arc1.Y) * (ptr1.Y - arc1.Y));
        distanceFromPtr2ToArc1 = ((ptr2.X - arc1.X) * (ptr2.X - arc1.X)) + ((ptr2.Y - arc1.Y) * (ptr2.Y - arc1.Y));

        distanceFromPtr1ToArc2 = ((ptr1.X - arc2.X) * (ptr1.X - arc2.X)) + ((ptr1.Y - arc2.Y) * (ptr1.Y - arc2.Y));
        distanceFromPtr2ToArc2 = ((ptr2.X - arc2.X) * (ptr2.X - arc2.X)) + ((ptr2.Y - arc2.Y) * (ptr2.Y - arc2.Y));

        double minDistanceTemp_1;

        minDistanceTemp_1 = Math.Min(Math.Min(distanceFromPtr1ToArc1, distanceFromPtr2ToArc1), Math.Min(distanceFromPtr1ToArc2, distanceFromPtr2ToArc2));

        if (minDistanceTemp_1.Equals(distanceFromPtr1ToArc1)) crossPoint = ptr1;
        if (minDistanceTemp_1.Equals(distanceFromPtr2ToArc1)) crossPoint = ptr2;
        if (minDistanceTemp_1.Equals(distanceFromPtr1ToArc2)) crossPoint = ptr1;
        if (minDistanceTemp_1.Equals(distanceFromPtr2ToArc2)) crossPoint = ptr2;
        if (d.Equals(0)) crossPoint = ptr1;

        return crossPoint;

      }

      // IV. Пересечение линия - дуга
      else if (curve1 is Line && curve2 is Arc)
      {
        // This branch repeats the Arc/Line branch step for step with the argument order swapped,
        // and it still picks the root by the arc's endpoints. Keep the two branches in step so
        // that swapping the arguments gives the same point.
        Line line = (Line)curve1;
        Arc arc = (Arc)curve2;

        report = "\nLine/ Arc\n";

        XYZ arc1 = arc.GetEndPoint(0);
        XYZ arc2 = arc.GetEndPoint(1);

        XYZ tempLine1 = line.GetEndPoint(0);
        XYZ tempLine2 = line.GetEndPoint(1);

        XYZ line1 = null;
        XYZ line2 = null;

        if (tempLine1.X < tempLine2.X)
        {
          line1 = line.GetEndPoint(0);
          line2 = line.GetEndPoint(1);
        }
        else
        {
          line1 = line.GetEndPoint(1);
          line2 = line.GetEndPoint(0);
        }

        XYZ c = arc.Center;
        double x1 = c.X;
        double y1 = c.Y;
        double r = arc.Radius;

        XYZ ptr1 = null;
        XYZ ptr2 = null;

        // Окружность:
        // (x- x1)* (x - x1) + (y - y1) * (y - y1) = r * r
        // Вертикальная линия
        // x = x1; y = kx + b
        // y1 = kx1 + b
        double a;
        double k;
        double eclipse;
        double b;
        double c_1;
        double d;
        double resultY1;
        double resultX2;
        double resultY2;
        double distanceFromPtr1ToArc1;
        double distanceFromPtr2ToArc1;
        double distanceFromPtr1ToArc2;
        double distanceFromPtr2ToArc2;


        // Линии || Y
        if (((line1.X - line2.X) * (line1.X - line2.X)) < 0.0001)
        {
          // The vertical-line quadratic in y, the same as in the Arc/Line case.
          a = 1;
          k = 0;
          eclipse = 2 * k * (line1.X - x1) - 2 * y1;
          b = k * (line1.X - x1) * (line1.X - x1) + y1 * y1 - r * r + line1.X * line1.X - 2 * line1.X * x1 + x1 * x1;
          d = eclipse * eclipse - 4 * a * b;

          if (d * d < 0.00001)
          {
            report += "| D = 0\n";
            d = 0;
          }
          else if (d < 0)
          {
            report += "| D < 0\n";
            crossPoint = null;
            return null;
          }

          report += string.Format("| A = {0}\n", a);
          report += string.Format("| B = {0}\n", eclipse);
          report += string.Format("| C = {0}\n", b);
          report += string.Format("| D = {0}\n", d);

          resultY1 = (-eclipse + Math.Sqrt(d)) / (2 * a);
          resultY2 = (-eclipse - Math.Sqrt(d)) / (2 * a);

          ptr1 = new XYZ(line1.X, resultY1, arc1.Z);
          ptr2 = new XYZ(line1.X, resultY2, arc1.Z);

          distanceFromPtr1ToArc1 = ((ptr1.X - arc1.X) * (ptr1.X - arc1.X)) + ((ptr1.Y - arc1.Y) * (ptr1.Y - arc1.Y));
          distanceFromPtr2ToArc1 = ((ptr2.X - arc1.X) * (ptr2.X - arc1.X)) + ((ptr2.Y - arc1.Y) * (ptr2.Y - arc1.Y));

          distanceFromPtr1ToArc2 = ((ptr1.X - arc2.X) * (ptr1.X - arc2.X)) + ((ptr1.Y - arc2.Y) * (ptr1.Y - arc2.Y));
          distanceFromPtr2ToArc2 = ((ptr2.X - arc2.X) * (ptr2.X - arc2.X)) + ((ptr2.Y - arc2.Y) * (ptr2.Y - arc2.Y));

          double minDistanceTemp;

          minDistanceTemp = Math.Min(Math.Min(distanceFromPtr1ToArc1, distanceFromPtr2ToArc1), Math.Min(distanceFromPtr1ToArc2, distanceFromPtr2ToArc2));

          if (minDistanceTemp.Equals(distanceFromPtr1ToArc1)) crossPoint = ptr1;
          if (minDistanceTemp.Equals(distanceFromPtr2ToArc1)) crossPoint = ptr2;
          if (minDistanceTemp.Equals(distanceFromPtr1ToArc2)) crossPoint = ptr1;
          if (minDistanceTemp.Equals(distanceFromPtr2ToArc2)) crossPoint = ptr2;
          if (d.Equals(0)) crossPoint = ptr1;

          return crossPoint;
        }
        // Горизонтальная линия
        // k = 0; y = y1; x = ax + b;
        if (((line1.Y - line2.Y) * (line1.Y - line2.Y)) < 0.0001)
        {
          report += "- k = 0\n";
          double k_1 = 0;
          double b_1 = line1.Y;
          double a_1 = 1;
          double b_2 = -2 * x1;
          double c_22 = (b_1 - y1) * (b_1 - y1) + x1 * x1 - r * r;
          double d_1 = b_2 * b_2 - 4 * a_1 * c_22;

          if (d_1 * d_1 < 0.00001)
          {
            report += "- D = 0\n";
            d_1 = 0;
          }
          else if (d_1 < 0)
          {
            report += "- D < 0\n";
            crossPoint = null;
            return null;
          }

          report += string.Format("- A = {0}\n", a_1);
          report += string.Format("- B = {0}\n", b_2);
          report += string.Format("- C = {0}\n", c_22);
          report += string.Format("- D = {0}\n", d_1);

          double resultX1 = (-b_2 + Math.Sqrt(d_1)) / (2 * a_1);
          double resultY = k_1 * resultX1 + b_1;
          double resultX22 = (-b_2 - Math.Sqrt(d_1)) / (2 * a_1);
          resultY2 = k_1 * resultX22 + b_1;

          ptr1 = new XYZ(resultX1, resultY, arc1.Z);
          ptr2 = new XYZ(resultX22, resultY2, arc1.Z);

          double distanceFromPtr1ToArc1_2 = ((ptr1.X - arc1.X) * (ptr1.X - arc1.X)) + ((ptr1.Y - arc1.Y) * (ptr1.Y - arc1.Y));
          double distanceFromPtr2ToArc1_2 = ((ptr2.X - arc1.X) * (ptr2.X - arc1.X)) + ((ptr2.Y - arc1.Y) * (ptr2.Y - arc1.Y));

          double distanceFromPtr1ToArc2_2 = ((ptr1.X - arc2.X) * (ptr1.X - arc2.X)) + ((ptr1.Y - arc2.Y) * (ptr1.Y - arc2.Y));
          double distanceFromPtr2ToArc2_2 = ((ptr2.X - arc2.X) * (ptr2.X - arc2.X)) + ((ptr2.Y - arc2.Y) * (ptr2.Y - arc2.Y));

          double minDistanceTemp_2;

          minDistanceTemp_2 = Math.Min(Math.Min(distanceFromPtr1ToArc1_2, distanceFromPtr2ToArc1_2), Math.Min(distanceFromPtr1ToArc2_2, distanceFromPtr2ToArc2_2));

          if (minDistanceTemp_2.Equals(distanceFromPtr1ToArc1_2)) crossPoint = ptr1;
          if (minDistanceTemp_2.Equals(distanceFromPtr2ToArc1_2)) crossPoint = ptr2;
          if (minDistanceTemp_2.Equals(distanceFromPtr1ToArc2_2)) crossPoint = ptr1;
          if (minDistanceTemp_2.Equals(distanceFromPtr2ToArc2_2)) crossPoint = ptr2;
          if (d_1.Equals(0)) crossPoint = ptr1;

          return crossPoint;
        }
        // The sloped-line quadratic in x, the same as in the Arc/Line case; the vertical branch
        // has already returned for |dx| under 0.01.
        k = (line1.Y - line2.Y) / (line1.X - line2.X);
        b = line1.Y - k * line1.X;

        a = k * k + 1;
        eclipse = 2 * k * (b - y1) - 2 * x1;
        c_1 = (b - y1) * (b - y1) + x1 * x1 - r * r;
        d = eclipse * eclipse - 4 * a * c_1;

        if (d * d < 0.00001)
        {
          report += "/ D = 0\n";
          d = 0;
        }
        else if (d < 0)
        {
          report += "/ D < 0\n";
          crossPoint = null;
          return null;
        }

        report += string.Format("/ A = {0}\n", a);
        report += string.Format("/ B = {0}\n", eclipse);
        report += string.Format("/ C = {0}\n", c_1);
        report += string.Format("/ D = {0}\n", d);

        double resultX1_1 = (-eclipse + Math.Sqrt(d)) / (2 * a);
        double resultY1_1 = k * resultX1_1 + b;
        double resultX2_1 = (-eclipse - Math.Sqrt(d)) / (2 * a);
        double resultY2_1 = k * resultX2_1 + b;

        ptr1 = new XYZ(resultX1_1, resultY1_1, arc1.Z);
        ptr2 = new XYZ(resultX2_1, resultY2_1, arc1.Z);

        distanceFromPtr1ToArc1 = ((ptr1.X - arc1.X) * (ptr1.X - arc1.X)) + ((ptr1.Y - arc1.Y) * (ptr1.Y - arc1.Y));
        distanceFromPtr2ToArc1 = ((ptr2.X - arc1.X) * (ptr2.X - arc1.X)) + ((ptr2.Y - arc1.Y) * (ptr2.Y - arc1.Y));

        distanceFromPtr1ToArc2 = ((ptr1.X - arc2.X) * (ptr1.X - arc2.X)) + ((ptr1.Y - arc2.Y) * (ptr1.Y - arc2.Y));
        distanceFromPtr2ToArc2 = ((ptr2.X - arc2.X) * (ptr2.X - arc2.X)) + ((ptr2.Y - arc2.Y) * (ptr2.Y - arc2.Y));

        double minDistanceTemp_1;

        minDistanceTemp_1 = Math.Min(Math.Min(distanceFromPtr1ToArc1, distanceFromPtr2ToArc1), Math.Min(distanceFromPtr1ToArc2, distanceFromPtr2ToArc2));

        if (minDistanceTemp_1.Equals(distanceFromPtr1ToArc1)) crossPoint = ptr1;
        if (minDistanceTemp_1.Equals(distanceFromPtr2ToArc1)) crossPoint = ptr2;
        if (minDistanceTemp_1.Equals(distanceFromPtr1ToArc2)) crossPoint = ptr1;
        if (minDistanceTemp_1.Equals(distanceFromPtr2ToArc2)) crossPoint = ptr2;
        if (d.Equals(0)) crossPoint = ptr1;

        return crossPoint;
      }

      // Reached by the Line/Line and Arc/Arc branches, and with null by unsupported curve types.
      return crossPoint;
    }

    // Определение углов для дуг
    public static double AngleBetween(XYZ center, XYZ point1, XYZ point2)
    {
      // Returns an angle in radians from Math.Acos, so between 0 and π, built from the slopes of
      // the rays from the center rather than from the vectors themselves. Only X and Y are used.
      // Points closer than 0.0001 to each other give 0.
      double resultAngle = 0;

      // 1. Линия через 2 точки и просто угол 0

      if (point1.DistanceTo(point2) < 0.0001)
      {
        resultAngle = 0;
        return resultAngle;
      }

      // Both points within 0.01 in X of the center lie on one vertical line through it, and 0 is
      // returned even when they are on opposite sides.
      if (((center.X - point1.X) * (center.X - point1.X) < 0.0001) &&
          ((center.X - point2.X) * (center.X - point2.X) < 0.0001))
      {
        resultAngle = 0;
        return resultAngle;

      }

      double k;
      double a;
      double b;
      double c;
      // 2. Линии || Y
      // (point1.X - A.X) * (point1.X - A.X) < 0,00001
      // (point2.X - A.X) * (point2.X - A.X) < 0.00001
      if ((center.X - point1.X) * (center.X - point1.X) < 0.0001)
      {
        // Only point1 is vertical from the center here, since the previous test ruled out both, so
        // point2's X differs by at least 0.01. k is the negated slope toward point2, because the X
        // difference is taken as center minus point. The Acos argument reduces to k/√(1 + k²), the
        // cosine between (0,1) and (1,k). Example: center (0,0), point2 (3,3): k = -1, angle
        // acos(-0.707) ≈ 2.356.
        k = (point2.Y - center.Y) / (center.X - point2.X);
        a = 0;
        b = 1;
        c = 1;
        resultAngle = Math.Acos((a * b + c * (k * b)) / (Math.Sqrt(a * a + c * c) * Math.Sqrt(b * b + (k * b) * (k * b))));
        return resultAngle;
      }

      // 3. Линии || Y
      // (point1.X - A.X) * (point1.X - A.X) < 0,00001
      // (point2.X - A.X) * (point2.X - A.X) < 0.00001
      if ((center.X - point2.X) * (center.X - point2.X) < 0.0001)
      {
        // The reverse case: point2 is vertical from the center, and the argument reduces to k/√(1
        // + k²) with k taken from point1.
        k = (point1.Y - center.Y) / (center.X - point1.X);
        a = 1;
        b = 1;
        c = k * a;
        resultAngle = Math.Acos((b * 0 + c * a) / (Math.Sqrt(b * b + c * c) * Math.Sqrt(0 + a * a)));
        return resultAngle;
      }

      // Обычный случай
      double k1 = (point1.Y - center.Y) / (center.X - point1.X);
      // Both X differences are now at least 0.01, so neither slope divides by zero. The points
      // become directions (1,k1) and (1,k2), so the angle depends only on the two slopes, and a
      // point mirrored through the center gives the same result. Example: center (0,0), point1
      // (1,1), point2 (1,-1): k1 = -1, k2 = 1, dot product 1 + k1·k2 = 0, angle π/2.
      double k2 = (point2.Y - center.Y) / (center.X - point2.X);
      a = 1;
      b = 1;
      c = k1 * a;
      double d = k2 * b;

      resultAngle = Math.Acos((a * b + c * d) / (Math.Sqrt(a * a + c * c) * Math.Sqrt(b * b + d * d)));
      return resultAngle;
    }

    #region
    // Определение начала и конца линии (ось), проходящей через полигон, для Геометрии Revit
    // Здесь рассматриваем закрытый полигон - например - ось башни
    // Определение точек пересечения для линии внутри полигона
    // Сколько пересечений - столько осей по определению

    // Будем использлвать p1, p2 для теоретической линии или Element [Line] для Revit Elemen[Line]
    public static XYZ[] Intersections(XYZ startPoint, XYZ endPoint, IEnumerable<CurveLoop> loops)
    {
      // Finds where the line through startPoint and endPoint crosses the loop edges, at
      // startPoint's height. It returns the crossings when there are exactly two and a filtered
      // set when there are more. Otherwise it returns startPoint and endPoint themselves.
      List<XYZ> result = new List<XYZ>();
      result.Add(startPoint);
      result.Add(endPoint);

      // Every edge of every loop goes into one flat list. Which loop an edge came from is not
      // kept, and IsValidPoints reuses this list.
      List<Curve> ptrCurves = new List<Curve>();

      foreach (CurveLoop cLoop in loops)
      {
        foreach (Curve cLoopCurve in cLoop)
        {
          ptrCurves.Add(cLoopCurve);
        }
      }

      List<XYZ> intersectionPoints = new List<XYZ>();
      // Пробуем найти где пересекаются линии
      foreach (Curve ptrOne in ptrCurves)
      {
        XYZ point11 = ptrOne.GetEndPoint(0);
        XYZ point12 = ptrOne.GetEndPoint(1);

        // Each edge is taken as the straight chord between its endpoints, moved to startPoint's Z,
        // so an Arc edge is tested as its chord and all tests lie in one plane.
        XYZ point21 = new XYZ(point11.X, point11.Y, startPoint.Z);
        XYZ point22 = new XYZ(point12.X, point12.Y, startPoint.Z);

        try 
        {
          string report1;
          // The point overload intersects the two infinite lines: the axis through startPoint and
          // endPoint, and the edge's chord.
          XYZ interPoint = Intersection(startPoint, endPoint, point21, point22, out report1);
          if (interPoint != null)
          {
            // Keeps the hit only if it lies on the edge. For a point on the segment, the distances
            // to both ends add up to its length, so |d2 - d1| under 0.001 means on the edge within
            // tolerance. Only the edge's extent is checked, not the axis's. Example: edge
            // (0,0)-(4,0), hit (1,0): d1 = 1 + 3 = 4 = d2, kept; hit (5,0): d1 = 5 + 1 = 6,
            // rejected.
            double d1 = interPoint.DistanceTo(point21) + interPoint.DistanceTo(point22);
            double d2 = point21.DistanceTo(point22);
            if (Math.Sqrt((d2 - d1) * (d2 - d1)) < 0.001)
            {
              // A hit within 0.001 of one already found is dropped, so a crossing at a vertex
              // shared by two edges counts once.
              if (IsValidPoint(interPoint, intersectionPoints))
              {
                intersectionPoints.Add(interPoint);
              }
            }
          }
        }
        catch(Exception ex)
        {
          // An exception on one edge is logged, and the loop goes on with the next edge.
          AppMain.LoggerShow(ex.ToString());
        }
      }

      // LINQ's OrderBy is a stable sort, so after the second call the points are ordered by Y with
      // X breaking ties.
      intersectionPoints = intersectionPoints.OrderBy(point => point.X).ToList();
      intersectionPoints = intersectionPoints.OrderBy(point => point.Y).ToList();
      if (intersectionPoints.Count == 2)
      {
        return intersectionPoints.ToArray();
      }
      else if (intersectionPoints.Count > 2)
      {
        AppMain.LoggerShow("intersectionPoints: " + intersectionPoints.Count.ToString());
        foreach (XYZ point in intersectionPoints)
          AppMain.LoggerShow(point.Print());
        List<XYZ> validPoints = new List<XYZ>();
        // Walks consecutive pairs in sorted order. A pair is kept unless it matches both ends of
        // some loop edge, and both of its points are added, so a point shared by two kept pairs
        // appears twice until deduplication below. Example: sorted hits P0, P1, P2 where P1–P2 are
        // an edge's ends give validPoints [P0, P1].
        for (int i = 1; i < intersectionPoints.Count; i++)
        {
          if (IsValidPoints(intersectionPoints[i - 1], intersectionPoints[i], ptrCurves))
          {
            validPoints.Add(intersectionPoints[i - 1]);
            validPoints.Add(intersectionPoints[i]);
          }
        }

        AppMain.LoggerShow("validPoints: " + validPoints.Count.ToString());
        foreach (XYZ point in validPoints)
          AppMain.LoggerShow(point.Print());

        // validPoints grows by twos, so its count is 0 or at least 2. With 0, the method falls
        // through to startPoint and endPoint.
        if (validPoints.Count > 1)
        {
          List<XYZ> trueValidPoints = new List<XYZ>();
          foreach (XYZ point in validPoints)
          {
            if (IsValidPoint(point, trueValidPoints))
            {
              trueValidPoints.Add(point);
            }
          }

          AppMain.LoggerShow("trueValidPoints: " + trueValidPoints.Count.ToString());
          foreach (XYZ point in trueValidPoints)
            AppMain.LoggerShow(point.Print());
          return trueValidPoints.ToArray();
        }
      }
      return result.ToArray();
    }

    /// <summary>
    /// Uses the same steps as the Line/Line branch of the curve overload, on raw points:
    /// startPoint1 and endPoint1 define the first line, and startPoint2 and endPoint2 the second.
    /// It returns the crossing of the infinite lines or a touching endpoint, and null when no case
    /// applies. A computed point takes its Z from startPoint1.
    /// </summary>
    public static XYZ Intersection(XYZ startPoint1, XYZ endPoint1, XYZ startPoint2, XYZ endPoint2, out string report)
    {
      XYZ crossPoint = null;
      report = string.Empty;
      XYZ point1 = startPoint1;
      XYZ point2 = endPoint1;

      XYZ point3 = startPoint2;
      XYZ point4 = endPoint2;

      XYZ ab = point2 - point1;
      XYZ cd = point4 - point3;
      XYZ ac = point3 - point1;

      report = "\nLine / Line\n";

      // As in the curve overload, ua is infinite or NaN for parallel lines and is used only in the
      // last branch.
      double ua = (cd.X * ac.Y - cd.Y * ac.X) / (cd.X * ab.Y - cd.Y * ab.X);

      // Проверка - может линии имеют общую точку ?
      if (point1.DistanceTo(point4) < 0.00001)
      {
        crossPoint = point1;
        report += "p = p1\n";
      }
      else if (point3.DistanceTo(point2) < 0.00001)
      {
        crossPoint = point3;
        report += "p = p2\n";
      }

      // Линии параллельны осям координатной системы
      // Линии || X
      // point1.X = point2.X и
      // point3.X = point4.X
      else if (((point1.X - point2.X) * (point1.X - point2.X) < 0.00001) &&
               ((point3.X - point4.X) * (point3.X - point4.X) < 0.00001))
      {
        // Only X is compared, and a match on point3 overrides one on point1.
        report += "|| lines \n";

        if ((point1.X - point4.X) * (point1.X - point4.X) < 0.0001)
        {
          crossPoint = point1;
          report += "p = p1\n";
        }
        if ((point3.X - point2.X) * (point3.X - point2.X) < 0.0001)
        {
          crossPoint = point3;
          report += "p = p2\n";
        }
      }
      // Линии || Y
      // point1.Y = point2.Y и
      // point3.Y = point4.Y
      else if (((point1.Y - point2.Y) * (point1.Y - point2.Y) < 0.00001) &&
               ((point3.Y - point4.Y) * (point3.Y - point4.Y) < 0.00001))
      {
        // Only Y is compared, and a match on point3 overrides one on point1.
        report += "= lines \n";

        if ((point1.Y - point4.Y) * (point1.Y - point4.Y) < 0.0001)
        {
          // Здесь может возникнуть ошибка - попробуй ка поработай с батей !
          try
          {
            crossPoint = point1;
          }
          catch (Exception ex)
          {
            report += string.Format("{0}\n", ex);
          }
        }
        if ((point3.Y - point2.Y) * (point3.Y - point2.Y) < 0.0001)
        {
          try
          {
            crossPoint = point3;
          }
          catch (Exception ex)
          {
            report += string.Format("{0}\n", ex);
          }
        }
      }

      // Обычный случай. Требуется расчетное определение координат.
      else if ((cd.X * ab.Y - cd.Y * ab.X) * (cd.X * ab.Y - cd.Y * ab.X) >= 0.00001)
      {
        // When called from Intersections, the first pair is the axis, so ua is the position along
        // the axis and can fall outside its ends.
        report += "/ lines расчет\n";

        double resX = point1.X + ua * ab.X;
        double resY = point1.Y + ua * ab.Y;

        crossPoint = new XYZ(resX, resY, point1.Z);
        report += string.Format("p = {0}\n", crossPoint);
      }

      return crossPoint;
    }

    // Определение точек пересечения для линии внутри полигона
    // Сколько пересечений - столько осей по определению
    public static XYZ[] Intersections(Line line, IEnumerable<CurveLoop> loops)
    {
      // Asks Revit's Curve.Intersect for each loop curve, so arcs are intersected as curves and no
      // points are moved to a common Z. Every point from each result is collected without
      // deduplication. The line's endpoints are not added, so an empty array means no crossings.
      XYZ startPoint = line.GetEndPoint(0);
      XYZ endPoint = line.GetEndPoint(1);

      List<XYZ> result = new List<XYZ>();

      List<Curve> ptrCurves = new List<Curve>();

      foreach (CurveLoop cLoop in loops)
      {
        foreach (Curve cLoopCurve in cLoop)
        {
          ptrCurves.Add(cLoopCurve);
        }
      }


      List<XYZ> intersectionPoints = new List<XYZ>();
      // Пробуем найти где пересекаются линии
      foreach (Curve ptrOne in ptrCurves)
      {
        SetComparisonResult setCompRes = line.Intersect(ptrOne, out IntersectionResultArray intRes);
        // A result is read only when it is not Disjoint and its array is present and holds
        // entries.
        if (setCompRes != SetComparisonResult.Disjoint && intRes != null && !intRes.IsEmpty)
        {
          foreach (IntersectionResult ir in intRes)
          {
            XYZ intPoint = ir.XYZPoint;
            if (intPoint != null)
            {
              intersectionPoints.Add(intPoint);
            }
          }
        }
      }

      // With stable sorts, the last OrderBy dominates: points end up ordered by Z, then Y, then X.
      intersectionPoints = intersectionPoints.OrderBy(point => point.X).ToList();
      intersectionPoints = intersectionPoints.OrderBy(point => point.Y).ToList();
      intersectionPoints = intersectionPoints.OrderBy(point => point.Z).ToList();
      foreach (XYZ point in intersectionPoints)
      {
        result.Add(point);
      }
      return result.ToArray();
    }

    /// <summary>
    /// True when any point lies within 0.001 of the given one; an empty sequence gives false.
    /// </summary>
    private static bool findSamePoint (XYZ point, IEnumerable<XYZ>points)
    {
      foreach (XYZ one in points)
      {
        if (one.DistanceTo(point) < 0.001)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The inverse of findSamePoint: true when no point is within 0.001, so an empty list accepts
    /// the first point. Intersections uses it to deduplicate hits.
    /// </summary>
    private static bool IsValidPoint (XYZ point, IEnumerable<XYZ> points)
    {
      foreach (XYZ one in points)
      {
        if (one.DistanceTo(point) < 0.001)
        {
          // Данная точка не может быть среди точек
          return false;
        }
      }
      // Так как текущая точка не обнаружена среди точек - она корректная
      return true;
    }

    /// <summary>
    /// Returns false when point1 and point2 match the two ends of some curve, in either order,
    /// after the curve's ends are moved to point1's Z; the pair is then that curve's chord. One end
    /// is matched within 0.001 and the other within 0.01. Any other pair, and any pair checked
    /// against an empty curve list, gives true.
    /// </summary>
    private static bool IsValidPoints(XYZ point1, XYZ point2, IEnumerable<Curve> curves)
    {
      foreach (Curve tempCurve in curves)
      {
        XYZ start1 = new XYZ(tempCurve.GetEndPoint(0).X, tempCurve.GetEndPoint(0).Y, point1.Z);
        XYZ end1 = new XYZ(tempCurve.GetEndPoint(1).X, tempCurve.GetEndPoint(1).Y, point1.Z);
        // Если линию нельзя построить - ее бы не существовало
        // Сравнить 2 точки - сравнить координаты X и Y - Z всегда равны !
        // Если линию через 2 точки отсекает линия-кривошипа - то пропустить линию
        // Она НЕ ВАЛИДНАЯ.  
        if (point1.DistanceTo(start1) < 0.001 && point2.DistanceTo(end1) < 0.01)
        {
          return false;
        }
        else if (point2.DistanceTo(start1) < 0.001 && point1.DistanceTo(end1) < 0.01)
        {
          return false;
        }
    }

      return true;
    }

    #endregion    
  }
}
