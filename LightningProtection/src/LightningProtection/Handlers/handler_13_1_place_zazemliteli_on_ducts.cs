/*
 * Places a row of security-device family instances along one duct that the user picks. The first
 * class carries the input: a symbol whose family and type names select the document's matching
 * symbol, spacing, minimum length and drop values kept both as typed text and as parsed
 * millimetres and feet, and three placement flags. The handler computes points along the duct's
 * straight location line, then creates, rotates, lowers and tags an instance at each point. Each
 * duct gets its own transaction inside a transaction group that is assimilated at the end. The
 * second class returns the last instance placed and a status string.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using LightningProtection.Filters;
using RevitAsync;
using RevitAsync.ExternalEvents;
using System.Linq;

namespace LightningProtection.Handlers;


public class handler_13_1_parameter
{
    /// <summary>
    /// Raw text as last set. The numeric properties change only when this text parses.
    /// </summary>
    private string elementDistanceMMString;
    private string minimalConductorLenghtMMString;
    private string opuskMMString;

    public FamilySymbol FamilySymbol { get; set; }

    public string ElementDistanceMMString
    {
        get => elementDistanceMMString;
        set
        {
            elementDistanceMMString = value;
            // The parse uses double.TryParse with the current culture. "1500" gives 1500 mm and
            // its feet equivalent. Unparsable text is stored but leaves the previous numbers
            // untouched, so text and numbers can then disagree.
            if (double.TryParse(value, out double result))
            {
                ElementDistanceMM = result;
                ElementDistanceFeet = ElementDistanceMM.MMIntoFeet();
            }
        }
    }
    public string MinimalConductorLenghtMMString
    {
        get => minimalConductorLenghtMMString;
        set
        {
            minimalConductorLenghtMMString = value;
            if (double.TryParse(value, out double result))
            {
                MinimalConductorLenghtMM = result;
                MinimalConductorLenghtFeet = MinimalConductorLenghtMM.MMIntoFeet();
            }
        }
    }
    public string OpuskMMString
    {
        get => opuskMMString;
        set
        {
            opuskMMString = value;
            if (double.TryParse(value, out double result))
            {
                OpuskMM = result;
                OpuskFeet = OpuskMM.MMIntoFeet();
            }
        }
    }

    /// <summary>
    /// These default to 0 until a parsable string is set. They can also be assigned directly, which
    /// bypasses the string properties.
    /// </summary>
    public double ElementDistanceMM { get; set; }
    public double ElementDistanceFeet { get; set; }
    public double MinimalConductorLenghtMM { get; set; }
    public double MinimalConductorLenghtFeet { get; set; }
    public double OpuskMM { get; set; }
    public double OpuskFeet { get; set; }

    /// <summary>
    /// Center spreads the leftover length evenly over both ends, StartOtherSide measures from the
    /// line's end point, and AtEndPoints adds instances at both ends of the line.
    /// </summary>
    public bool Center { get; set; } = false;
    public bool StartOtherSide { get; set; } = false;
    public bool AtEndPoints { get; set; } = false;
}

public class handler_13_1_result
{
    /// <summary>
    /// Overwritten on every placement, so it ends as the last instance created, or null if nothing
    /// was placed.
    /// </summary>
    public FamilyInstance? FamilyInstance { get; set; } = null;
    /// <summary>
    /// Receives "esc" when the pick is cancelled.
    /// </summary>
    public string handlerResult { get; set; } = string.Empty;
}

/// <summary>
/// создает заземлители по одному проводнику
/// </summary>
public class handler_13_1_place_zazemliteli_on_ducts : SyncGenericExternalEventHandler<handler_13_1_parameter, handler_13_1_result>
{
    public override object Clone() => new handler_13_1_place_zazemliteli_on_ducts();

    public override string GetName()
        => GetType().Name ?? "";

    private UIApplication Uiapp { get; set; }
    public Document Doc { get; set; }

    protected override handler_13_1_result Handle(
        UIApplication uiapp,
        handler_13_1_parameter parameter)
    {
        AppMain.LoggerShow("-> " + GetName());

        var result = new handler_13_1_result
        {
            FamilyInstance = null,
            handlerResult = string.Empty,
        };

        UIDocument uidoc = uiapp.ActiveUIDocument;
        var selector = uidoc.Selection;
        Uiapp = uiapp;
        Document doc = uidoc.Document;
        Doc = doc;

        var elementDistanceFeet = parameter.ElementDistanceFeet;
        var minimalConductorLenghtFeet = parameter.MinimalConductorLenghtFeet;
        var opuskFeet = parameter.OpuskFeet;

        if (selector == null)
        {
            return result;
        }

        // Restricts picking to duct curves.
        ElementOfBICFilter elementOfBICFilter = new(new List<BuiltInCategory>
        {
            BuiltInCategory.OST_DuctCurves,
        });

        IList<Reference>? elementReferences = null;

        Reference? elementReference = null;
        try
        {
            // On cancel, elementReferences stays null, so the method returns at the else branch
            // below with "esc" in the result. Any other pick error returns at once.
            elementReference = selector.PickObject(
                ObjectType.Element,
                elementOfBICFilter,
                "Указать проводник ");

            elementReferences = new List<Reference>();
            elementReferences.Add(elementReference);
        }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException e1)
        {
            result.handlerResult += "esc";
            AppMain.LoggerShow(e1.ToString() ?? "");
        }
        catch (Exception e1)
        {
            AppMain.LoggerShow(e1.ToString());
            return result;
        }

        List<Duct> sections = new List<Duct>();
        if (elementReferences != null)
        {
            foreach (var elementReference2 in elementReferences)
            {
                Element element = doc.GetElement(elementReference2.ElementId);
                if (element is Duct section)
                {
                    sections.Add(section);
                }
            }                        
        }
        else
        {
            return result;
        }



        // Takes the first security-device symbol whose family name and type name equal those of
        // parameter.FamilySymbol, so the symbol placed is found by name in this document.
        var symbol = new FilteredElementCollector(doc)
            .OfClass(typeof(FamilySymbol))
            .Cast<FamilySymbol>()
            .Where(s => s.Category.Id.GetValue() == (long)BuiltInCategory.OST_SecurityDevices)
            .Where(s => s.FamilyName.Equals(parameter.FamilySymbol.FamilyName))
            .Where(s => s.Name.Equals(parameter.FamilySymbol.Name))
            .ToList()
            .First();

        #region transaction

        FamilySymbol? targetSymbol = symbol;

        // The group collects the per-duct transactions, and Assimilate below merges them into one
        // undo step. Assimilate also runs after the catch, so committed work survives an
        // exception.
        using var ts11 = new TransactionGroup(doc, TransactName.ZazemliteliCreate);
        ts11.Start();
        try
        {

            foreach (var mepCurve in sections)
            {
                // создаем точку по оси, от начала

                if (mepCurve.Location is not LocationCurve locationCurve) continue;

                Line? line = locationCurve.Curve as Line;

                if (line == null) continue;

                // Reversing the line makes the spacing count from the duct's other end.
                if (parameter.StartOtherSide)
                {
                    line = line.CreateReversed() as Line;
                }

                if (line == null) continue;

                // Ducts shorter than the minimum length get no instances.
                if (line.Length < minimalConductorLenghtFeet) continue;

                var lineDirection = line.Direction;
                var rotationAngle = line.GetXYRotationAngle();

                AppMain.LoggerShow(" --- rotationAngle: " + rotationAngle.ToString() + " : " + rotationAngle.RadiansToDegrees().ToString());

                var distanceSection = line.Length;

                var angle = lineDirection.AngleTo(XYZ.BasisZ);
                var angle1 = angle / Math.PI * 180;

                AppMain.LoggerShow("длина: " + line.Length.FeetIntoMM().ToString());
                AppMain.LoggerShow("расстояние между проводниками: " + elementDistanceFeet.FeetIntoMM().ToString());
                AppMain.LoggerShow("минимальная длина проводника: " + minimalConductorLenghtFeet.FeetIntoMM().ToString());
                AppMain.LoggerShow("symbol.Name: " + targetSymbol?.Name);

                if (targetSymbol == null)
                {
                    continue;
                }

                #region вычисления для создания элементов

                var shiftDirection = targetSymbol.GetShiftDirection();
                AppMain.LoggerShow(" --- shiftDirection: " + shiftDirection.PrintInFeet());
                var conductorDirection = targetSymbol.GetConductorDirection();
                AppMain.LoggerShow(" --- conductorDirection: " + conductorDirection.PrintInFeet());

                // The horizontal shift comes from the symbol, replacing the value read from the
                // parameter. The vertical drop further down still uses parameter.OpuskFeet.
                opuskFeet = targetSymbol.GetShift();
                AppMain.LoggerShow(" --- shift: " + opuskFeet.FeetIntoMM().ToString());

                // AngleTo returns 0 to π, so the symbol's conductor direction adds a non-negative
                // in-plane angle to the line's rotation.
                rotationAngle += new XYZ(conductorDirection.X, conductorDirection.Y, 0).Normalize().AngleTo(XYZ.BasisX);
                // These loops only act outside ±2π. For example, 7.0 rad becomes about 0.717 rad,
                // and angles within ±2π are left as they are.
                while (rotationAngle > 0 && rotationAngle > Math.PI * 2)
                {
                    rotationAngle -= Math.PI * 2;
                }
                while (rotationAngle < 0 && rotationAngle < -Math.PI * 2)
                {
                    rotationAngle += Math.PI * 2;
                }

                AppMain.LoggerShow(" --- rotationXYAngle: " + rotationAngle.RadiansToDegrees().ToString());
                #endregion

                var length = distanceSection;

                // A zero spacing makes the division infinite, and Convert.ToInt32 then throws
                // OverflowException. The group's catch logs it, and nothing is placed for that
                // duct.
                int count = Convert.ToInt32(Math.Truncate(length / elementDistanceFeet)); // кол во элементов
                double count3 = length - count * elementDistanceFeet; // длина остатка

                List<XYZ> curveXYZes = new List<XYZ>();

                if (parameter.AtEndPoints)
                {
                    curveXYZes.Add(line.Evaluate(0.0, true));
                }

                // проверка 20220301: шаг удлиняется или укорачивается, если остаток без возможности разместить элемент (заземлитель) менее 10 см

                if (parameter.Center)
                {
                    // The last full step is kept only if the remainder exceeds half the spacing
                    // plus 100 mm. With an 11000 mm line and 3000 mm spacing, count is 3 and the
                    // remainder 2000 mm, which beats 1600 mm, so three points are placed at 2500,
                    // 5500 and 8500 mm, leaving 2500 mm at each end.
                    if (count3 > elementDistanceFeet / 2d + DoubleIntExtension.MMIntoFeet(100))
                    {
                        for (int i = 1; i < count + 1; i++)
                        {
                            curveXYZes
                                .Add(line.Evaluate((count3 / 2 + elementDistanceFeet * i - elementDistanceFeet / 2) / length, true));
                        }
                    }
                    else
                    {
                        // Here one step is dropped. With a 10000 mm line, count is 3 and the
                        // remainder 1000 mm, which is under 1600 mm, so two points go at 3500 and
                        // 6500 mm, centred by half the remainder.
                        for (int i = 1; i < count; i++)
                        {
                            curveXYZes
                                .Add(line.Evaluate((count3 / 2 + elementDistanceFeet * i) / length, true));
                        }
                    }
                }
                else
                {
                    // Without Center, the points start one spacing from the line start. For 11000
                    // mm with 3000 mm spacing, they fall at 3000, 6000 and 9000 mm.
                    if (count3 > elementDistanceFeet / 2d + DoubleIntExtension.MMIntoFeet(100))
                    {
                        for (int i = 1; i < count + 1; i++)
                        {
                            curveXYZes
                                .Add(line.Evaluate(elementDistanceFeet * i / length, true));
                        }
                    }
                    else
                    {
                        for (int i = 1; i < count; i++)
                        {
                            curveXYZes
                                .Add(line.Evaluate(elementDistanceFeet * i / length, true));
                        }
                    }
                }

                if (parameter.AtEndPoints)
                {
                    curveXYZes.Add(line.Evaluate(1.0, true));
                }


                #region transaction

                // One transaction per duct, so a failure rolls back only that duct's instances.
                using var ts1 = new Transaction(doc, TransactName.CreateNewFamilyInstances);
                ts1.Start();
                try
                {
                    if (!targetSymbol.IsActive)
                        targetSymbol.Activate();

                    foreach (XYZ item in curveXYZes)
                    {
                        // The insertion point is moved back by the symbol's shift along its shift
                        // direction.
                        var pntBetweenCorner = item - new Autodesk.Revit.DB.XYZ(
                                (shiftDirection * opuskFeet).X,
                                (shiftDirection * opuskFeet).Y,
                                (shiftDirection * opuskFeet).Z);

                        var zazemlitel3Instance = mepCurve.Document.Create.NewFamilyInstance(
                                pntBetweenCorner,
                                targetSymbol,
                                mepCurve.ReferenceLevel,
                                StructuralType.NonStructural);

                        #region Rotation

                        if (rotationAngle != 0)
                        {
                            // Adding the shift back gives the original point on the duct axis. The
                            // rotation turns about a vertical line through that point, so the
                            // instance swings around the duct rather than around its own insertion
                            // point.
                            var pntroratioangle = pntBetweenCorner + shiftDirection * opuskFeet;

                            ElementTransformUtils.RotateElement(
                                doc,
                                zazemlitel3Instance.Id,
                                Line.CreateBound(pntroratioangle,
                                    new Autodesk.Revit.DB.XYZ(pntroratioangle.X, pntroratioangle.Y, pntroratioangle.Z + 0.1)),
                                rotationAngle);
                        }

                        #endregion

                        #region смещение заземлителя вниз

                        // First lowers the instance by the duct's reference-level elevation, or by
                        // 0 when there is no level. The next move then drops it further by
                        // parameter.OpuskFeet.
                        ElementTransformUtils.MoveElement(
                            doc,
                            zazemlitel3Instance.Id,
                            new XYZ(
                                0,
                                0,
                                -(mepCurve.ReferenceLevel?.Elevation ?? 0)));

                        ElementTransformUtils.MoveElement(
                            doc,
                            zazemlitel3Instance.Id,
                            new XYZ(
                                0,
                                0,
                                -parameter.OpuskFeet)
                        );

                        #endregion

                        #region id проводника

                        // Stores the duct's element id as a number in the shared parameter found
                        // by that GUID. The write is skipped when the family has no such
                        // parameter.
                        _ = zazemlitel3Instance
                            .get_Parameter(FOP_.Id_проводника.Guid)
                            ?.Set((double)mepCurve.Id.GetValue());

                        #endregion

                        result.FamilyInstance = zazemlitel3Instance;
                    }

                    ts1.Commit();
                }
                catch (Exception e1)
                {
                    // Rolls back only a transaction that was actually started, discarding this
                    // duct's partial placements.
                    if (ts1.HasStarted())
                    {
                        ts1.RollBack();
                    }
                    AppMain.LoggerShow(e1.ToString());
                }
                #endregion
            }
        }
        catch (Exception e1)
        {
            AppMain.LoggerShow(e1.ToString());
        }
        ts11.Assimilate();
        #endregion

        AppMain.LoggerShow("<- " + GetName());

        return result;
    }
}
