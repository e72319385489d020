/*
 * Extension helpers for Revit geometry and units. They convert between Revit's internal feet and
 * millimetres or metres (304.8 mm per foot), and between radians and degrees with whole turns
 * dropped. They also measure plan angles for lines, family instances and views, round lengths to 5
 * mm steps, format points and boxes as text for the log, and build a bounding box from a point
 * list. The print and angle helpers reuse the unit conversions, so logged coordinates read as
 * whole millimetres, and several angle helpers write their results through AppMain.LoggerShow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
namespace LightningProtection;
public static class DoubleIntExtension
{
    public static long GetValue(this ElementId elementId)
    {
        return elementId.Value;
    }
    public static double MMIntoFeet(this double input)
    {
        // Dividing by 304.8 turns millimetres into Revit's feet, e.g. 3048 mm gives 10 ft.
        return input / 304.8;
    }

    public static double FeetToDoubleMM(this double input)
    {
        return input * 304.8;
    }

    public static int FeetIntoMM(this double input)
    {
        // Rounds to the nearest whole millimetre, e.g. 1 ft is 304.8 mm and gives 305;
        // Math.Round's default sends exact halves to the even integer.
        return (int)Math.Round(input * 304.8, 0);
    }

    public static double FeetIntoM1Digits(this double input)
    {
        // Feet to metres kept to one decimal: 10 ft is 3.048 m and gives 3.0.
        return Math.Round(input * 304.8 / 1000, 1);
    }

    public static double MMIntoFeet(this int input)
    {
        // Integer millimetres still divide as double because 304.8 is a double, so 8 mm gives
        // about 0.0262 ft.
        return input / 304.8;
    }

    public static double RadiansToDegrees(this double input_radians)
    {
        // Whole turns are removed from the magnitude and the sign is restored, so the result lies
        // in (-360, 360): -7 rad has 1 whole turn, leaves about 0.717 rad, and returns about
        // -41.07°.
        int sign_r = Math.Sign(input_radians);
        double a_r = Math.Abs(input_radians);
        int k_rc = Convert.ToInt32(Math.Truncate(a_r / (2 * Math.PI)));
        double a_rr = a_r - 2 * Math.PI * k_rc;
        double degrees = (360 / (2 * Math.PI)) * a_rr;
        double alpha1 = degrees * sign_r;
        return alpha1;
    }

    public static double DegreesToRadians(this double degrees)
    {
        // Truncation toward zero strips whole turns but keeps the sign: 450° becomes 90° (π/2),
        // -90° stays -π/2, and 360° itself maps to 0.
        int d_k = Convert.ToInt32(Math.Truncate(degrees / 360));
        double degreess = degrees - 360 * d_k;
        double angle = ((2 * Math.PI) / 360) * degreess;
        return angle;
    }

    public static double GetXYRotationAngle(this Line line)
    {
        XYZ direction = line.Direction;
        // Only the plan component of the direction counts; Z is dropped before normalizing.
        direction = new XYZ(direction.X, direction.Y, 0).Normalize();

        XYZ basisXP = new(1, 0, 0);
        XYZ basisYP = new(0, 1, 0);
        XYZ basisXM = new(-1, 0, 0);
        XYZ basisYM = new(0, -1, 0);
        // A projection at the origin and each of the four axis directions are caught with a 0.0001
        // tolerance, so they return exactly 0, 90°, 180° or 270°.
        if (direction.DistanceTo(new XYZ(0, 0, 0)) < 0.0001)
            return 0;
        if (direction.DistanceTo(basisXP) < 0.0001)
            return 0;

        if (direction.DistanceTo(basisYP) < 0.0001)
            return 90d.DegreesToRadians();

        if (direction.DistanceTo(basisXM) < 0.0001)
            return 180d.DegreesToRadians();

        if (direction.DistanceTo(basisYM) < 0.0001)
            return 270d.DegreesToRadians();

        // Off the axes, the angle to the preceding axis is added to that axis's angle, giving a
        // counterclockwise angle from +X in [0, 2π): (-1, 1) is 45° from +Y, so 135°; (1, -1) is
        // 45° from -Y, so 315°.
        if (direction.Y > 0)
        {
            if (direction.X > 0) return direction.AngleTo(basisXP);
            if (direction.X < 0)
                return direction.AngleTo(basisYP) + 90d.DegreesToRadians();
        }
        else
        {
            if (direction.X < 0)
                return direction.AngleTo(basisXM) + 180d.DegreesToRadians();
            if (direction.X > 0)
                return direction.AngleTo(basisYM) + 270d.DegreesToRadians();
        }

        return 0;
    }

    public static double GetAngleBtwLines(this Line thisline, Line line, Solid solid)
    {
        // AngleTo gives only the smaller angle, 0 to π. To tell whether the true angle is reflex,
        // a probe point is placed 1 mm (1/304.8 ft) from thisline's start along the bisector of
        // both directions. A 0.1 ft vertical ray from it is then tested against the solid. If no
        // part of the ray lies inside, the angle becomes 2π minus it, e.g. 90° turns into 270°.
        double angle = thisline.Direction.AngleTo(line.Direction);
        XYZ middlePoint = (thisline.Direction + line.Direction) / 2;
        middlePoint = middlePoint.Normalize();
        middlePoint = middlePoint / 304.8;
        XYZ point = thisline.GetEndPoint(0) + middlePoint;
        AppMain.LoggerShow("middle point: " + point.Print());
        Line ray = Line.CreateBound(point, new XYZ(point.X, point.Y, point.Z + 0.1));
        SolidCurveIntersection intersections = solid.IntersectWithCurve(ray, new SolidCurveIntersectionOptions()
            { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside });
        int segNumbers = intersections.SegmentCount;
        AppMain.LoggerShow("segNumbers: " + segNumbers);
        if (segNumbers == 0) angle = 2 * Math.PI - angle;
        return angle;
    }
    public static double GetAngleToBasicY(this FamilyInstance famInst)
    {
        // Uses the instance's full transform Y axis with Z included, unlike the view overload,
        // which flattens first. AngleTo has no side, so an axis leaning to +X is taken as 2π minus
        // the angle, and the result reads counterclockwise from +Y: an axis along +X gives 3π/2,
        // along -X gives π/2.
        XYZ im_dir = famInst.GetTotalTransform().BasisY;
        double angle_to_y = im_dir.AngleTo(XYZ.BasisY);

        if (im_dir.X < 0)
            angle_to_y = angle_to_y + 0;
        else if (im_dir.X > 0)
            angle_to_y = (2 * Math.PI) - angle_to_y;
        else
            angle_to_y = angle_to_y + 0;
        return angle_to_y;
    }

    public static double GetAngleToBasicY(this View view)
    {
        XYZ viewDirection = view.ViewDirection;
        // The view direction is flattened to XY before measuring, with the same side rule as the
        // family instance overload, so a direction of (1, 0, z) gives 3π/2.
        double angle_to_y = new XYZ(viewDirection.X, viewDirection.Y, 0).AngleTo(XYZ.BasisY);
        if (viewDirection.X < 0)
            angle_to_y = angle_to_y + 0;
        else if (viewDirection.X > 0)
            angle_to_y = 2 * Math.PI - angle_to_y;
        else
            angle_to_y += 0;

        AppMain.LoggerShow(
            "GetAngleToBasicY() - угол в плоскости XY к оси Y: " + Math.Round(angle_to_y, 4) + " (" +
            Math.Round(angle_to_y.RadiansToDegrees(), 2) + ")");
        return angle_to_y;
    }

    public static double GetAngleToBasicZ(this View view)
    {
        XYZ viewDirection = view.ViewDirection;
        // Measured in 3D, so a direction of (0, 0, 1) gives 0 and any horizontal direction gives
        // π/2.
        double angle_to_z = viewDirection.AngleTo(XYZ.BasisZ);
        AppMain.LoggerShow(
            "GetAngleToBasicZ() - угол сечения к плоскости XY: " + Math.Round(angle_to_z, 4) + " (" +
            Math.Round(angle_to_z.RadiansToDegrees(), 2) + ")");
        return angle_to_z;
    }

    public static double StringToDouble(this string input)
    {
        // Parses with the current culture; unparseable or null text yields 0, so a 0 result cannot
        // tell a failure from a real zero.
        bool success = double.TryParse(input, out double key);
        if (success)
        {
            return key;
        }
        else
        {
            return 0;
        }
    }

    public static string Print(this XYZ input)
    {
        if (input == null) return "point is null";
        // Coordinates print as whole millimetres, e.g. (1, 0, 0) ft prints as (305, 0, 0).
        return $"({input.X.FeetIntoMM()}, {input.Y.FeetIntoMM()}, {input.Z.FeetIntoMM()})";
    }

    public static string PrintInFeet(this XYZ input)
    {
        if (input == null) return "point is null";
        return $"({input.X}, {input.Y}, {input.Z})";
    }

    public static string Print(this List<XYZ> input)
    {
        if (input == null) return "list is null";
        string res = string.Empty;
        // A header line with the count comes first, then one point per line; TrimEnd drops the
        // final newline.
        res += $"points in list: {input.Count()}:\n";
        foreach (XYZ point in input)
        {
            res += point.Print() + "\n";
        }

        return res.TrimEnd();
    }

    public static string Print(this BoundingBoxXYZ input)
    {
        if (input == null) return "bb is nul";
        return "bb min: " + input.Min.FeetIntoMM() + "; bb max: " + input.Max.FeetIntoMM();
    }

    public static BoundingBoxXYZ GetBB(this List<XYZ> input)
    {
        (double Xmin, double Ymin, double Zmin) = (double.MaxValue, double.MaxValue, double.MaxValue);
        (double Xmax, double Ymax, double Zmax) = (double.MinValue, double.MinValue, double.MinValue);

        // Takes the component-wise minimum and maximum over all points; for an empty list Min
        // stays at double.MaxValue and Max at double.MinValue.
        foreach (XYZ point in input)
        {
            if (point.X < Xmin) Xmin = point.X;
            if (point.Y < Ymin) Ymin = point.Y;
            if (point.Z < Zmin) Zmin = point.Z;
            if (point.X > Xmax) Xmax = point.X;
            if (point.Y > Ymax) Ymax = point.Y;
            if (point.Z > Zmax) Zmax = point.Z;
        }

        return new BoundingBoxXYZ
            { Min = new XYZ(Xmin, Ymin, Zmin), Max = new XYZ(Xmax, Ymax, Zmax) };
    }


    /// <summary>
    /// кратность 5 мм
    /// </summary>
    public static double MMIntoFeet5(this double valueInMM)
    {
        // Works in millimetres. It rounds to a whole millimetre, then takes the last digit of the
        // absolute value (sign times value is non-negative before % 10). Digits 0–2 drop to the
        // lower ten, 3–7 go to the five, and 8–9 go up to the next ten, away from zero for
        // negatives: 1232 → 1230, 1234 → 1235, 1238 → 1240, -1238 → -1240. The result is returned
        // in feet.
        double value = valueInMM;
        int valueSign = 1;
        if (value != 0)
            valueSign = (int)(value / Math.Abs(value));
        double valueRounded = Math.Round(value, 0);
        int last = valueSign * Convert.ToInt32(valueRounded) % 10;
        if (last >= 0 && last < 3)
        {
            double result = Math.Truncate(valueRounded / 10) * 10;
            return MMIntoFeet(result);
        }

        if (last >= 3 && last < 8)
        {
            double result = Math.Truncate(valueRounded / 10) * 10 + valueSign * 5;
            return MMIntoFeet(result);
        }

        {
            double result = Math.Truncate(valueRounded / 10) * 10 + valueSign * 10;
            return MMIntoFeet(result);
        }
    }





    public static double RoundIn5mm(this double valueInFeet)
    {
        // Same 5 mm steps as MMIntoFeet5, but the input is in feet and is converted to millimetres
        // first: 1 ft (304.8 mm) rounds to 305 mm and returns 305/304.8 ft.
        double value = valueInFeet.FeetToDoubleMM();
        int valueSign = 1;
        if (value != 0)
            valueSign = (int)(value / Math.Abs(value));
        double valueRounded = Math.Round(value, 0);
        int last = valueSign * Convert.ToInt32(valueRounded) % 10;
        if (last >= 0 && last < 3)
        {
            double result = Math.Truncate(valueRounded / 10) * 10;
            return MMIntoFeet(result);
        }

        if (last >= 3 && last < 8)
        {
            double result = Math.Truncate(valueRounded / 10) * 10 + valueSign * 5;
            return MMIntoFeet(result);
        }

        {
            double result = Math.Truncate(valueRounded / 10) * 10 + valueSign * 10;
            return MMIntoFeet(result);
        }
    }

    public static string FeetIntoMM(this XYZ input)
    {
        // Produces the same text as Print for a point, but without the null check.
        return $"({input.X.FeetIntoMM()}, {input.Y.FeetIntoMM()}, {input.Z.FeetIntoMM()})";
    }
}
