/*
 * Static extension helpers for a Revit add-in: conversion between Revit's internal feet and
 * millimetres or metres (304.8 mm per foot), radian and degree conversion that strips whole turns,
 * and planar angles of lines, family instances and views measured from fixed axes. It also snaps
 * values to 5 mm steps and formats points and bounding boxes as debug text. Most helpers stand
 * alone. The Print overloads reuse FeetIntoMM, the view Y-angle logs its result through
 * RadiansToDegrees, and the two 5 mm helpers finish through MMIntoFeet. Several angle helpers
 * write to AppMain.LoggerShow as a side effect.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace SolvoRio
{
    public static class DoubleIntExtension
    {
        /// <summary>
        /// перевод мм в футы
        /// </summary>
        /// <param name="input">перевод мм в футы</param>
        /// <returns></returns>
        public static double MMIntoFeet(this double input)
        {
            // One foot is exactly 304.8 mm, so 1000 mm gives about 3.2808 ft.
            return input / 304.8;
        }

        /// <summary>
        /// перевод из футов в мм
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static double FeetToDoubleMM(this double input)
        {
            return input * 304.8;
        }

        /// <summary>
        /// Math.Round with no mode uses banker's rounding, so an exact .5 mm goes to the even whole
        /// number: 2.5 mm gives 2, 3.5 mm gives 4.
        /// </summary>
        public static int FeetIntoMM(this double input)
        {
            return (int)Math.Round((input * 304.8), 0);
        }

        /// <summary>
        /// Возвращает значение в метрах, округлённое до одного знака после запятой
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static double FeetIntoM1Digits(this double input)
        {
            // Converts feet to metres rounded to one decimal: 10 ft = 3048 mm = 3.048 m, returned
            // as 3.0.
            return Math.Round((input * 304.8 / 1000), 1);
        }

        /// <summary>
        /// This int overload converts whole millimetres without a cast; the division is done in
        /// double because 304.8 is a double.
        /// </summary>
        public static double MMIntoFeet(this int input)
        {
            return input / 304.8;
        }

        /// <summary>
        /// перевод из радиан в градусы
        /// </summary>
        /// <param name="input_radians"></param>
        /// <returns></returns>
        public static double RadiansToDegrees(this double input_radians)
        {
            const double circle = (2 * Math.PI);
            // The method works on the absolute value and restores the sign at the end, so full
            // turns are removed toward zero. For example, -7 rad loses one whole turn (6.2832) and
            // leaves 0.7168 rad, about 41.07 degrees, which is returned as -41.07. An input of
            // zero has sign 0 and returns 0.
            var sign = Math.Sign(input_radians);
            var abs_radians = Math.Abs(input_radians);
            var revolutions = Convert.ToInt32(Math.Truncate(abs_radians / circle));
            double revolutions_removed = abs_radians - circle * revolutions;
            return (((180 / Math.PI) * revolutions_removed) * sign);
        }
        /// <summary>
        /// перевод из градусов в радианы
        /// </summary>
        /// <param name="degrees"></param>
        /// <returns></returns>
        public static double DegreesToRadians(this double degrees)
        {
            // Truncation drops whole turns toward zero and keeps the sign, so 450 gives π/2, -450
            // gives -π/2, and every result stays between -2π and 2π.
            var revolutions = Convert.ToInt32(Math.Truncate(degrees / 360));
            double revolutions_removed = degrees - 360 * revolutions;

            return (((Math.PI) / 180) * revolutions_removed);
        }

        /// <summary>
        /// Returns the line's direction, projected onto XY, as a counterclockwise angle from +X in
        /// [0, 2π). Axis-aligned directions are matched first with a 0.0001 tolerance. Otherwise
        /// the quadrant decides which axis AngleTo measures from, because AngleTo alone only gives
        /// 0..π. For example, (1, -1) is in the fourth quadrant: AngleTo(-Y) is π/4, plus 3π/2
        /// gives 7π/4 (315 degrees).
        /// </summary>
        public static double GetXYRotationAngle(this Line line)
        {
            var vector = line.Direction;
            vector = new XYZ(vector.X, vector.Y, 0).Normalize();
            var basicX = new XYZ(1, 0, 0);
            var basicY = new XYZ(0, 1, 0);
            var basicXn = new XYZ(-1, 0, 0);
            var basicYn = new XYZ(0, -1, 0);
            // A direction with no XY component, within tolerance, is treated as angle 0.
            if (vector.DistanceTo(new XYZ(0, 0, 0)) < 0.0001) return 0.0;
            if (vector.DistanceTo(basicX) < 0.0001) return 0.0;
            if (vector.DistanceTo(basicY) < 0.0001) return Math.PI / 2;
            if (vector.DistanceTo(basicXn) < 0.0001) return Math.PI; //3.1415926535897931 - 180 deg
            if (vector.DistanceTo(basicYn) < 0.0001) return Math.PI / 180 * 270; //4.71238898038469 - 270 deg.
            if (vector.Y > 0)
            {
                if (vector.X > 0) //1 четверть
                    return vector.AngleTo(basicX);
                else if (vector.X < 0) //2 четверть
                    return vector.AngleTo(basicY) + Math.PI / 2;
            }
            else
            {
                if (vector.X < 0) //3 четверть
                    return vector.AngleTo(basicXn) + Math.PI; //pi - 180 deg
                else if (vector.X > 0) //4 четверть
                    return vector.AngleTo(basicYn) + Math.PI / 180 * 270;
            }
            return 0;
        }

        /// <summary>
        /// Returns the angle between the two directions, choosing between the direct angle (0..π
        /// from AngleTo) and its reflex complement by probing the solid. If a short vertical probe
        /// placed on the bisector, just off the start of thisline, has no segment inside the solid,
        /// the method returns 2π minus the angle. For example, two directions 90 degrees apart
        /// whose probe misses the solid give 270 degrees.
        /// </summary>
        public static double GetAngleBtwLines(this Line thisline, Line line, Solid solid)
        {
            var radRotationAngle = thisline.Direction.AngleTo(line.Direction);

            // Averaging the two unit directions and normalizing gives their bisector; dividing by
            // 304.8 shortens it to 1 mm expressed in feet.
            var pointMid = ((thisline.Direction + line.Direction) / 2).Normalize() / 304.8;
            var pointStart = thisline.GetEndPoint(0) + pointMid;
            AppMain.LoggerShow("middle point: " + pointStart.Print());
            // The probe runs 0.1 ft straight up from the test point, so it counts as inside only
            // when solid material lies directly above that point.
            var line2 = Line.CreateBound(pointStart, new XYZ(pointStart.X, pointStart.Y, pointStart.Z + 0.1));
            var intlines = solid.IntersectWithCurve(line2,
                new SolidCurveIntersectionOptions
                { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside }).SegmentCount;
            AppMain.LoggerShow("segNumbers: " + intlines);
            if (intlines == 0)
            {
                radRotationAngle = Math.PI * 2 - radRotationAngle;
            }

            return radRotationAngle;
        }

        /// <summary>
        /// Measures the instance's local Y axis counterclockwise from global +Y, in [0, 2π).
        /// AngleTo gives 0..π, and when the axis leans toward +X the angle becomes 2π minus that
        /// value. So a local Y pointing to -X stays π/2, and one pointing to +X becomes 3π/2.
        /// </summary>
        public static double GetAngleToBasicY(this FamilyInstance famInst)
        {
            var fam_view_direction = famInst.GetTotalTransform().BasisY;
            var angle_view_y = fam_view_direction.AngleTo(XYZ.BasisY);
            // The branches that add 0 leave the AngleTo result unchanged; only a positive X flips
            // it.
            if (fam_view_direction.X < 0)
            { angle_view_y = angle_view_y + 0; }
            else if (fam_view_direction.X > 0)
                angle_view_y = (Math.PI * 2) - angle_view_y;
            else angle_view_y = angle_view_y + 0;

            return angle_view_y;
        }

        /// <summary>
        /// Uses the same measurement for the view direction, but flattens it to XY first so the
        /// view's tilt does not change the plan angle. The sign test reads X from the unflattened
        /// vector, which has the same X.
        /// </summary>
        public static double GetAngleToBasicY(this View view)
        {
            var view_direction = view.ViewDirection;
            var flat_view_direction = new XYZ(view_direction.X, view_direction.Y, 0);
            var angle_view_y = flat_view_direction.AngleTo(XYZ.BasisY);
            if (view_direction.X < 0)
            { angle_view_y = angle_view_y + 0; }
            else if (view_direction.X > 0)
                angle_view_y = (Math.PI * 2) - angle_view_y;
            else angle_view_y = angle_view_y + 0;

            AppMain.LoggerShow("GetAngleToBasicY() - угол в плоскости XY к оси Y: " + Math.Round(angle_view_y, 4) +  $" ({Math.Round(angle_view_y.RadiansToDegrees(),2)})");

            return angle_view_y;
        }

        public static double GetAngleToBasicZ(this View view)
        {
            // Gives a result from 0 to π: 0 for a direction along +Z, π/2 for a horizontal
            // direction, π along -Z.
            var angle_view_z = view.ViewDirection.AngleTo(XYZ.BasisZ);

            AppMain.LoggerShow("GetAngleToBasicZ() - угол сечения к плоскости XY: " + Math.Round(angle_view_z, 4) + $" ({Math.Round(angle_view_z.RadiansToDegrees(), 2)})");

            return angle_view_z;
        }


        public static double StringToDouble(this string input)
        {
            // Parses with the current culture's number format. Null, empty and unparsable text all
            // return 0, so a real 0 cannot be told apart from a failed parse.
            if (double.TryParse(input, out var result))
                return result;
            return 0;
        }

        public static string Print(this XYZ input)
        {
            // Coordinates are shown as whole millimetres, so points less than 1 mm apart print the
            // same.
            return input != null ? $"({input.X.FeetIntoMM()}, {input.Y.FeetIntoMM()}, {input.Z.FeetIntoMM()})" : "point is null";
        }

        public static string PrintInFeet(this XYZ input)
        {
            return input != null ? $"({input.X}, {input.Y}, {input.Z})" : "point is null";
        }

        public static string Print(this List<XYZ> input)
        {
            if (input == null) return "list is null";
            var text = string.Empty;
            // Writes a header line with the count, then one point per line; TrimEnd removes the
            // final newline.
            text += $"points in list: {input.Count()}:\n";
            foreach (var xyz in input)
            {
                text += xyz.Print() + "\n";
            }
            return text.TrimEnd();
        }

        public static string Print(this BoundingBoxXYZ input)
        {
            // Min and Max go through the XYZ overload of FeetIntoMM, giving the same millimetre
            // text as Print.
            return input != null ? "bb min: " + input.Min.FeetIntoMM() + "; bb max: " + input.Max.FeetIntoMM() : "bb is nul";
        }

        /// <summary>
        /// расчитать габаритный контейнерспредоставленного набора точек
        /// </summary>
        /// <param name="input">набор точек из которого рассчитать габаритный контейнер</param>
        /// <returns></returns>
        public static BoundingBoxXYZ GetBB(this List<XYZ> input)
        {
            var min = (x: double.MaxValue, y: double.MaxValue, z: double.MaxValue);
            var max = (x: double.MinValue, y: double.MinValue, z: double.MinValue);

            foreach (var xyz in input)
            {
                if (xyz.X < min.x) min.x = xyz.X;
                if (xyz.Y < min.y) min.y = xyz.Y;
                if (xyz.Z < min.z) min.z = xyz.Z;
                if (xyz.X > max.x) max.x = xyz.X;
                if (xyz.Y > max.y) max.y = xyz.Y;
                if (xyz.Z > max.z) max.z = xyz.Z;
            }

            var newbb = new BoundingBoxXYZ();
            newbb.Min = new XYZ(min.x, min.y, min.z);
            newbb.Max = new XYZ(max.x, max.y, max.z);
            return newbb;
        }

        /// <summary>
        /// округление до десятка. есл осталось больше 5 округляет в большую сторону
        /// </summary>
        /// <param name="valueInMM"></param>
        /// <returns></returns>
        public static double MMIntoFeet5(this double valueInMM)
        {
            var inputValue = valueInMM;
            var signMultiply = 1;
            if (inputValue != 0) signMultiply = (int)(inputValue / System.Math.Abs(inputValue));
            var valueInMMInt = System.Math.Round(inputValue, 0);
            // The multiply and % have equal precedence and run left to right, so the sign is
            // applied first and digit is the last digit of the magnitude (0..9) for either sign;
            // -1236 gives 1236 % 10 = 6.
            var digit = signMultiply * System.Convert.ToInt32(valueInMMInt) % 10;
            // Truncate moves toward zero, so for negatives the base ten is the one nearer zero,
            // and the 5 or 10 is added with the sign: -1238 gives -1230 - 10 = -1240.
            if (digit >= 0 && digit < 3) return (System.Math.Truncate(valueInMMInt / 10) * 10).MMIntoFeet();
            if (digit >= 3 && digit < 8) return (System.Math.Truncate(valueInMMInt / 10) * 10 + signMultiply * 5).MMIntoFeet();
            return (System.Math.Truncate(valueInMMInt / 10) * 10 + signMultiply * 10).MMIntoFeet();
        }

        /// <summary>
        /// округление до десятка. если осталось больше 5 округляет в большую сторону (вне зависимости от знака)
        /// </summary>
        /// <param name="valueInFeet">округление число в FEET</param>
        /// <returns>возвращает округленное в десятых число </returns>
        public static double RoundIn5mm(this double valueInFeet)
        {
            var valueInMM = valueInFeet.FeetToDoubleMM();
            var signMultiply = 1;
            if (valueInMM != 0) signMultiply = (int)(valueInMM / System.Math.Abs(valueInMM));
            var valueInMMInt = System.Math.Round(valueInMM, 0);
            var digit = signMultiply * System.Convert.ToInt32(valueInMMInt) % 10;
            if (digit >= 0 && digit < 3) return (System.Math.Truncate(valueInMMInt / 10) * 10).MMIntoFeet();
            if (digit >= 3 && digit < 8) return (System.Math.Truncate(valueInMMInt / 10) * 10 + signMultiply * 5).MMIntoFeet();
            return (System.Math.Truncate(valueInMMInt / 10) * 10 + signMultiply * 10).MMIntoFeet();
        }

        /// <summary>
        /// Возвращает строку xyz в мм
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string FeetIntoMM(this XYZ input)
        {
            return $"({input.X.FeetIntoMM()}, {input.Y.FeetIntoMM()}, {input.Z.FeetIntoMM()})";
        }
    }
}
