/*
 * Places lightning-protection holder family instances along conductors that are modelled as Revit
 * ducts, running synchronously as an external event handler. Handle first gathers the conductors.
 * These are either every duct whose type family name is one of two fixed strings, or a single duct
 * the user picks. It then looks up three holder types in the security-devices category by the
 * family and type names given in the parameter. Inside one transaction group, each straight
 * conductor has its slope measured, either from its own direction or from a plane frame stored as
 * JSON on the duct, and that slope picks the flat-roof, inclined-roof or vertical holder type.
 * Points are laid out along the line from the spacing and otstup, and each conductor's holders are
 * created, shifted, rotated and tagged with its id in one transaction; every created instance is
 * added to the returned result.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using LightningProtection.Filters;
using RevitAsync.ExternalEvents;
using System;
using System.Collections.Generic;
using System.Linq;
using static LightningProtection.InstanceExtensions;

namespace LightningProtection.Handlers
{
    /// <summary>
    /// External-event handler whose result carries the holder instances it created. Clone returns a
    /// fresh handler with none of the Uiapp/Doc state copied.
    /// </summary>
    public class handler_13_place_derzhateli_on_ducts :
        SyncGenericExternalEventHandler<handler_13_parameter, handler_13_result>
    {
        /// <summary>
        /// Делает копию делегата
        /// </summary>
        /// <returns></returns>
        public override object Clone() => new handler_13_place_derzhateli_on_ducts();

        /// <summary>
        /// Type name, used as the marker in the entry and exit log lines of Handle.
        /// </summary>
        public override string GetName() => this.GetType().Name ?? "";


        /// <summary>
        /// Set at the start of every Handle call, so it holds the application of the last run.
        /// </summary>
        private UIApplication Uiapp { get; set; }
        /// <summary>
        /// Overwritten at the start of every Handle call with the active document.
        /// </summary>
        public Document Doc { get; set; }

        /// <summary>
        /// Needs an open active UI document, because uidoc.Document is read without a check. Every
        /// early return still hands back a result with a non-null FamilyInstances list.
        /// </summary>
        protected override handler_13_result Handle(UIApplication uiapp, handler_13_parameter parameter)
        {
            AppMain.LoggerShow($"-> {GetName()}");

            var uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;

            var doc = uidoc.Document;

            Doc = doc;

            // Initialised before any early return, so callers never see null fields. handlerResult
            // is set only to "esc" when the user cancels the pick.
            handler_13_result output = new handler_13_result();
            output.FamilyInstances = new List<FamilyInstance>();
            output.handlerResult = string.Empty;

            // These values are compared directly with Revit curve lengths, which are in internal
            // feet. The logs convert them to millimetres for display.
            double elementDistance = parameter.ElementDistanceFeet;                        //расстояние между проводниками
            double minimalConductorLenght = parameter.MinimalConductorLenghtFeet;          //минимальная длина проводника
            double otstup = parameter.OtstupFeet;                                          //отступ
            // opusk is replaced by CommonLibrary.GetShift(symbol) for each conductor before its
            // first use, so the value read here never reaches placement.
            double opusk = parameter.OpuskFeet;                                            //опуск

            List<Duct> validConductors = new List<Duct>();
            // Whole-document mode takes ducts only by their type's family name. Ducts of other
            // families, or of types with no or an empty family name, are left out.
            if (parameter.AllDucts)
            {
                IList<Element> elements = new FilteredElementCollector(doc)
                    .OfClass(typeof(Duct))
                    .ToElements();

                foreach (var element in elements)
                {
                    if (element is Duct duct)                                                          //если это воздуховод
                    {
                        var ductType = duct.DuctType;
                        // The ?. yields null when the type lacks the parameter, and the
                        // IsNullOrEmpty check then drops that duct.
                        var paramValue = ductType.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM)?.AsString();        //если параметр семейства воздуховода равен "Круглый проводник"
                        if (!string.IsNullOrEmpty(paramValue))
                        {
                            if (paramValue.Equals("Круглый проводник") ||

                                paramValue.Equals("Система изолированной молниезащиты"))
                            {
                                validConductors.Add(duct);
                            }
                        }
                    }
                }
            }
            else
            {
                // Pick mode: the filter allows only duct curves, and exactly one element is
                // picked. That one reference is wrapped in a one-item list, which the loop below
                // walks.
                var selection = uidoc.Selection;
                if (selection is null) return output;
                ISelectionFilter selFilt = new ElementOfBICFilter(new List<BuiltInCategory>()
                {
                    BuiltInCategory.OST_DuctCurves                                                                         //это проводники
                });

                IList<Reference> selected = null;
                Reference selectedElementReference = null;

                try
                {
                    selectedElementReference = selection.PickObject(ObjectType.Element, selFilt, "Указать проводник ");

 selected = new List<Reference>();
selected.Add(selectedElementReference);
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException ex)
                {
                    // A user cancel appends "esc" to handlerResult. Any other exception is only
                    // logged and returns with handlerResult still empty.
                    output.handlerResult += "esc";
                    AppMain.LoggerShow(ex.ToString());
                    return output;
                }
                catch (Exception ex)
                {
                    AppMain.LoggerShow(ex.ToString());
                    return output;
                }
                if (selected != null)
                {
                    foreach (Reference selectedConductorReference in selected)
                    {
                        Element selectedElement = doc.GetElement(selectedConductorReference.ElementId);   //проводник

                        // A picked element that is not a Duct is dropped, which leaves
                        // validConductors empty, and nothing is created.
                        if (selectedElement is Duct conductor)                                        //если этот проводник - воздуховод
                        {
                            validConductors.Add(conductor);
                        }
                    }
                }
                else
                {
                    return output;
                }
            }

            // Each of the three lookups is independent. First throws when no type matches the
            // category, family name and type name, and so does a null name object in the
            // parameter. The catch leaves that symbol null, and later only conductors that need it
            // are skipped.
            FamilySymbol symbolPloskayaKrovlya = null;
            FamilySymbol symbolNaklonnayaKrovlya = null;
            FamilySymbol symbolVertTokovod = null;
            try
            {
                symbolPloskayaKrovlya = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol))
                .Cast<FamilySymbol>()
                .Where(s => s.Category.Id.GetValue() ==
                            (int)BuiltInCategory.OST_SecurityDevices)
                .Where(s => s.FamilyName.Equals(
                    parameter.FamilySymbolForPloskayaKrovla.FamilyName))
                .Where(s => s.Name.Equals(parameter.FamilySymbolForPloskayaKrovla.Name))
               .ToList()
                .First();
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
            try
            {
                symbolNaklonnayaKrovlya = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol))
                .Cast<FamilySymbol>()
                .Where(s => s.Category.Id.GetValue() ==
                            (int)BuiltInCategory.OST_SecurityDevices)
                .Where(s => s.FamilyName.Equals(
                    parameter.FamilySymbolForNaklonnayaKrovla.FamilyName))
                .Where(s => s.Name.Equals(parameter.FamilySymbolForNaklonnayaKrovla.Name))
               .ToList()
                .First();
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
            try
            {
                symbolVertTokovod = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol))
                .Cast<FamilySymbol>()
                .Where(s => s.Category.Id.GetValue() ==
                            (int)BuiltInCategory.OST_SecurityDevices)
                .Where(s => s.FamilyName.Equals(
                    parameter.FamilySymbolForVertikalniiTokovod.FamilyName))
                .Where(s => s.Name.Equals(parameter.FamilySymbolForVertikalniiTokovod.Name))
               .ToList()
                .First();
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
            // This is only a starting value; each conductor reassigns symbol from its slope before
            // it is used.
            var symbol = symbolPloskayaKrovlya;

            // Each conductor's holders are made in their own transaction inside this group. A
            // failure on one conductor rolls back only that conductor's instances. Assimilate at
            // the end merges all committed transactions into one undo step.
            using (TransactionGroup transGroup = new TransactionGroup(doc, TransactName.DerzhateliCreate))
            {
                transGroup.Start();

                try
                {
                    foreach (Duct conductor in validConductors)                                      //перебор выделенных проводников
                    {
                        // Only straight conductors are handled. A duct without a curve location,
                        // or whose curve is not a Line, is skipped.
                        LocationCurve locationCurve = conductor.Location as LocationCurve;               //пробуем получить линию, по которой проходит воздуховод
                        if (locationCurve == null) continue;

                        Line conductorLocalLine = locationCurve.Curve as Line;       //пробуем перевести кривую, по которой проходит воздуховод, в тип Line
                        if (conductorLocalLine == null) continue;

                        // Reversing makes every position below count from the other end, because
                        // Evaluate's normalised parameter 0 is the line start.
                        if (parameter.StartOtherSide)
                        {
                            conductorLocalLine = conductorLocalLine.CreateReversed() as Line;
                        }
                        if (conductorLocalLine == null) continue;
                        // Lines shorter than the minimal length get no holders.
                        if (conductorLocalLine.Length < minimalConductorLenght) continue;

                        XYZ dir = conductorLocalLine.Direction;
                        // rotationAngle starts as GetXYRotationAngle of the line. It is later
                        // increased by the angle of the chosen family's own conductor direction.
                        double rotationAngle = conductorLocalLine.GetXYRotationAngle();
                        AppMain.LoggerShow($" --- rotationAngle: {rotationAngle} : {rotationAngle.RadiansToDegrees()}");

                        double lineLenght = conductorLocalLine.Length;

                        // AngleTo gives the unsigned angle in [0, π] to +Z. A horizontal line
                        // gives 90°, a line rising at 45° gives 45°, the same line falling gives
                        // 135°, and a line straight up gives 0°.
                        var vertAngle = dir.AngleTo(XYZ.BasisZ);
                        var vert_angle_gradus = vertAngle / Math.PI * 180;
                        AppMain.LoggerShow($"длина: {conductorLocalLine.Length.FeetIntoMM()}");
                        AppMain.LoggerShow($"расстояние между проводниками: {elementDistance.FeetIntoMM()}");
                        AppMain.LoggerShow($"отступ: {otstup.FeetIntoMM()}");
                        AppMain.LoggerShow($"минимальная длина проводника: {minimalConductorLenght.FeetIntoMM()}");
                        AppMain.LoggerShow($"symbolPloskayaKrovlya.Name: {symbolPloskayaKrovlya?.Name}");
                        AppMain.LoggerShow($"symbolNaklonnayaKrovlya.Name: {symbolNaklonnayaKrovlya?.Name}");
                        AppMain.LoggerShow($"symbolVertTokovod.Name: {symbolVertTokovod?.Name}");
                        AppMain.LoggerShow($"--> угол vert_angle_gradus: {vert_angle_gradus}");

                        // A missing Id_вида parameter gives 0, which switches off the plane-frame
                        // path below.
                        var viewId = conductor.get_Parameter(FOP_.Id_вида.Guid)?.AsInteger() ?? 0;
                        AppMain.LoggerShow($"viewId: {viewId}");

                        // Any exception while reading, parsing or logging the frame is only
                        // logged. planeFrame keeps whatever had been assigned by then, and null
                        // skips the plane-frame path.
                        Models.PlaneFrame? planeFrame = default;
                        try
                        {
                            string jsonStr = conductor.get_Parameter(FOP_.PlaneFrame.Guid)?.AsString() ?? "";
                            planeFrame = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.PlaneFrame>(jsonStr);
                            AppMain.LoggerShow(jsonStr);
                            AppMain.LoggerShow($"frame.point0.GetXYZ().Print():{planeFrame.point0.GetXYZ().Print()}");
                        }
                        catch (Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }

                        // When both a view id and a frame are present, the slope is recomputed
                        // from the plane through the frame's three points instead of from the line
                        // direction.
                        if (viewId > 0 && planeFrame != null)
                        {
                            // The view is fetched only for the log line. The reference plane below
                            // is created in the document's active view.
                            var v = doc.GetElement(Make.ElementId(viewId)) as View;
                            AppMain.LoggerShow($"viewId подтверждено: {v?.Id.GetValue()}");

                            XYZ p1 = planeFrame.point1.GetXYZ();
                            XYZ p0 = planeFrame.point0.GetXYZ();
                            XYZ p2 = planeFrame.point2.GetXYZ();

                            using (Transaction trans = new Transaction(doc, TransactName.CreateNewFamilyInstances))
                            {
                                trans.Start();

                                try
                                {
                                    // The plane is created and committed here only to read its
                                    // normal. vertAngle becomes 90° minus the normal's angle to
                                    // +Z. A horizontal plane gives 90°, a downward normal gives
                                    // −90° (absolute 90°), a plane tilted 30° gives 60°, and a
                                    // vertical plane gives 0°. If this step fails, the rollback
                                    // keeps the line-based angle.
                                    var refPlane = doc.Create.NewReferencePlane2(p1, p0, p2, doc.ActiveView);
                                    var refVectorRefPlane = refPlane.FreeEnd.Subtract(refPlane.BubbleEnd);

                                    var normalVector = refPlane.GetPlane().Normal;
                                    vertAngle = (Math.PI / 2) -
                                                normalVector.AngleTo(XYZ.BasisZ);
                                    vert_angle_gradus = vertAngle / Math.PI * 180;
                                    AppMain.LoggerShow($"==> угол vert_angle_gradus: {vert_angle_gradus}");
                                    trans.Commit();
                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString());
                                    if (trans.HasStarted())
                                    {
                                        trans.RollBack();
                                    }
                                }
                            }
                        }

                        // Slope classes use the absolute angle. [80°, 90.001°) selects the
                        // flat-roof holder and [20°, 80°) the inclined one. Everything else, below
                        // 20° or from 90.001° up (such as a falling 45° line at 135°), selects the
                        // vertical holder.
                        if (Math.Abs(vert_angle_gradus) >= 80 && Math.Abs(vert_angle_gradus) < 90.001)
                        {
                            AppMain.LoggerShow($"по плоской кровле");
                            symbol = symbolPloskayaKrovlya;
                        }
                        else if (Math.Abs(vert_angle_gradus) >= 20 && Math.Abs(vert_angle_gradus) < 80)
                        {
                            AppMain.LoggerShow($"по наклонной кровле");
                            symbol = symbolNaklonnayaKrovlya;
                        }
                        else
                        {
                            AppMain.LoggerShow($"вертикальный токовод");
                            symbol = symbolVertTokovod;
                        }
                        // If the chosen type was not found during the lookups, this conductor gets
                        // no holders.
                        if (symbol == null) continue;


                        // Shift direction, conductor direction and shift length all come from the
                        // chosen type through CommonLibrary, so they change with the slope class.
                        XYZ shiftDirection = CommonLibrary.GetShiftDirection(symbol);
                        AppMain.LoggerShow($" --- shiftDirection: {shiftDirection.PrintInFeet()}");

                        XYZ conductorDirection = CommonLibrary.GetConductorDirection(symbol);
                        AppMain.LoggerShow($" --- conductorDirection: {conductorDirection.PrintInFeet()}");


                        opusk = CommonLibrary.GetShift(symbol);
                        AppMain.LoggerShow($" --- shift: {opusk.FeetIntoMM()}");


                        {
                            // The family's conductor direction is flattened to XY, and its
                            // unsigned angle from +X (0 to π) is added to the line's angle. The
                            // loops only pull values beyond ±2π back. For example, 7.0 rad becomes
                            // about 0.717 rad, while 5 rad or −1 rad stay unchanged.
                            rotationAngle += new XYZ(conductorDirection.X, conductorDirection.Y, 0).Normalize().AngleTo(XYZ.BasisX);
                            while (rotationAngle > 0 && rotationAngle > Math.PI * 2) rotationAngle -= Math.PI * 2;
                            while (rotationAngle < 0 && rotationAngle < -Math.PI * 2) rotationAngle += Math.PI * 2;
                        }
                        AppMain.LoggerShow($" --- rotationXYAngle: {rotationAngle.RadiansToDegrees()}");


                        //количество проводников
                        int conductors_count = Convert.ToInt32(Math.Truncate(((lineLenght / elementDistance) + 0.00001)));

                        // conductors_count truncates length / spacing with a 0.00001 tolerance, so
                        // an exact multiple that computes as 2.9999999 still counts. Length 10 ft
                        // with spacing 3 ft gives 3, and length 9 ft also gives 3. The loops below
                        // try count + 2 candidate positions.
                        AppMain.LoggerShow($" --- conductors_count: {conductors_count}");
                        //остаток от деления
                        double rest_part = lineLenght - (conductors_count * elementDistance);
                        // rest_part is only logged and does not affect placement.
                        AppMain.LoggerShow($" --- rest_part: {rest_part.FeetToDoubleMM()}");

                        // Points are collected in order from the line start to its end, and
                        // holders are created in that order.
                        List<XYZ> points = new List<XYZ>();

                        //если расстояние между проводниками меньше длины выделенной линии
                        //и если отступ меньше длины выделенной линии
                        //и если отступ меньше расстояние между проводниками
                        //то..
                        if (elementDistance < lineLenght && otstup < lineLenght && otstup < elementDistance)
                        {
                            // Center mode places holders symmetrically. Positions otstup +
                            // spacing·i from the start are kept while they are below half the
                            // length, then mirrored from the far end. The midpoint is added when
                            // the two halves don't already meet. Example: length 12, spacing 3,
                            // otstup 1 gives 1 and 4 from the start, the midpoint 6, then 8 and
                            // 11.
                            if (parameter.Center)
                            {
                                bool needAdd0_5 = true;
                                List<double> leftDistance = new List<double>();
                                for (int i = 0; i < (conductors_count + 2); i++)                                        //перебор всех возможных точек установки проводников
                                {
                                    if (otstup + (elementDistance * i) < (lineLenght / 2))
                                    {
                                        leftDistance.Add(otstup + (elementDistance * i));
                                        try
                                        {
                                            points.Add(conductorLocalLine.Evaluate(((otstup + (elementDistance * i)) / lineLenght), true)); //каждая Х-ая точка добавляется в лист вычисленных точек
                                        }
                                        catch (Exception ex)
                                        {
                                            AppMain.LoggerShow(ex.ToString());
                                        }
                                        // Once a start-side position lies within half a spacing of
                                        // the middle, the loop stops and no midpoint is added.
                                        // Length 10, spacing 3, otstup 1 stops at 4 (greater than
                                        // 3.5), giving points 1, 4, 6 and 9.
                                        if (otstup + (elementDistance * i) > (lineLenght / 2 - elementDistance / 2))
                                        {
                                            needAdd0_5 = false;
                                            break;
                                        }
                                    }
                                    else if (Math.Abs(otstup + (elementDistance * i) - (lineLenght / 2)) < 0.00001)
                                    {
                                        try
                                        {
                                            points.Add(conductorLocalLine.Evaluate(0.5, true));
                                        }
                                        catch (Exception ex)
                                        {
                                            AppMain.LoggerShow(ex.ToString());
                                        }
                                        needAdd0_5 = false;
                                        break;
                                    }
                                }

                                if (needAdd0_5)
                                {
                                    try
                                    {
                                        points.Add(conductorLocalLine.Evaluate(0.5, true));
                                    }
                                    catch (Exception ex)
                                    {
                                        AppMain.LoggerShow(ex.ToString());
                                    }
                                }

                                // Walking leftDistance backwards keeps the mirrored points in
                                // start-to-end order.
                                for (int i = leftDistance.Count - 1; i >= 0; i--)
                                {
                                    try
                                    {
                                        points.Add(conductorLocalLine.Evaluate(((lineLenght - leftDistance[i]) / lineLenght), true)); //каждая Х-ая точка добавляется в лист вычисленных точек
                                    }
                                    catch (Exception ex)
                                    {
                                        AppMain.LoggerShow(ex.ToString());
                                    }
                                }
                            }
                            else
                            {
                                // Positions otstup + spacing·i run from the start, and one that
                                // lands at most 0.5 mm past the end is placed at the end itself.
                                // Example: length 10, spacing 3, otstup 1 gives 1, 4, 7 and 10,
                                // while i = 4 gives 13 and is dropped.
                                for (int i = 0; i < (conductors_count + 2); i++)                                        //перебор всех возможных точек установки проводников
                                {
                                    if (otstup + (elementDistance * i) < lineLenght)
                                    {
                                        try
                                        {
                                            points.Add(conductorLocalLine.Evaluate(((otstup + (elementDistance * i)) / lineLenght), true)); //каждая Х-ая точка добавляется в лист вычисленных точек
                                        }
                                        catch (Exception ex)
                                        {
                                            AppMain.LoggerShow(ex.ToString());
                                        }
                                    }
                                    else if (Math.Abs(otstup + (elementDistance * i) - lineLenght) < 0.5.MMIntoFeet())
                                    {
                                        try
                                        {
                                            points.Add(conductorLocalLine.Evaluate(1, true));
                                        }
                                        catch (Exception ex)
                                        {
                                            AppMain.LoggerShow(ex.ToString());
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When the spacing or otstup check fails, points stays empty. The
                            // transaction below then commits without creating holders for this
                            // conductor.
                            AppMain.ShowInformView("Неверные данные");
                        }

                        //теперь создаем вычисленные объекты в выборках точек
                        using (Transaction trans = new Transaction(doc, TransactName.CreateNewFamilyInstances))
                        {
                            trans.Start();

                            try
                            {
                                // The type is activated inside the transaction before it is
                                // placed.
                                if (!symbol.IsActive) symbol.Activate();

                                // Inclined-roof holders with a stored plane frame are hosted on a
                                // reference plane. All other holders are placed on the conductor's
                                // level, then rotated and moved.
                                if (symbol == symbolNaklonnayaKrovlya)
                                {
                                    foreach (XYZ point in points)                                                                                   //перебор всех точек с созданными проводниками
                                    {
                                        // pt is the conductor point moved back by
                                        // shiftDirection·opusk. For example, direction (0, 0, 1)
                                        // with opusk 0.1 ft puts pt 0.1 ft below the point.
                                        XYZ pt = point - new XYZ(
                                            (shiftDirection * opusk).X,
                                            (shiftDirection * opusk).Y,
                                            (shiftDirection * opusk).Z
                                            ); //координаты точки с учетом смещения

                                        FamilyInstance familyInstance = null;

                                        if (viewId > 0 && planeFrame != null)
                                        {
                                            var p1 = planeFrame.point1.GetXYZ();
                                            var p0 = planeFrame.point0.GetXYZ();
                                            var p2 = planeFrame.point2.GetXYZ();

                                            // A new reference plane is created for every point.
                                            // The holder is placed on it opusk away from the point
                                            // against the plane normal, using the line direction
                                            // as its reference direction, and it gets no rotation
                                            // or level move.
                                            ReferencePlane refPlane = doc.Create.NewReferencePlane2(p1, p0, p2, doc.ActiveView);
                                            XYZ refVectorRefPlane = refPlane.FreeEnd.Subtract(refPlane.BubbleEnd);

                                            pt = point - refPlane.Normal * opusk;
                                            familyInstance = doc.Create.NewFamilyInstance(refPlane.GetReference(), pt, conductorLocalLine.Direction, symbol);
                                            AppMain.LoggerShow("f.Id: " + familyInstance?.Id);
                                        }
                                        else
                                        {
                                            // The vertical rotation axis passes through pt +
                                            // shiftDirection·opusk, which is the original
                                            // conductor point. The holder therefore swings about
                                            // the conductor rather than about its own insertion
                                            // point.
                                            familyInstance = doc.Create.NewFamilyInstance(pt, symbol, conductor.ReferenceLevel, StructuralType.NonStructural);   //создаем семейство
                                            if (rotationAngle != 0)
                                            {
                                                XYZ p = pt + (shiftDirection * opusk);
                                                ElementTransformUtils.RotateElement(
                                                    doc,
                                                    familyInstance.Id,
                                                    Line.CreateBound(p, new XYZ(p.X, p.Y, p.Z + .1)),
                                                    rotationAngle);
                                            }
                                        }

                                        // A holder placed with a level is moved down by its
                                        // level's elevation. This is meant to cancel the level
                                        // offset applied when it was placed with a level, and with
                                        // no level it is moved 0.
                                        if (!(viewId > 0 && planeFrame != null))
                                        ElementTransformUtils.MoveElement(
                                            doc,
                                            familyInstance.Id,
                                            new XYZ(
                                                0,
                                                0,
                                                -conductor.ReferenceLevel?.Elevation ?? 0));


                                        // Writes the conductor's element id, cast to int, into the
                                        // holder's Id_проводника parameter. The ?. skips this when
                                        // the instance lacks that parameter.
                                        var result = familyInstance?.get_Parameter(FOP_.Id_проводника.Guid)?.Set((int)conductor.Id.GetValue());
                                        if(familyInstance != null) output.FamilyInstances.Add(familyInstance);
                                    }
                                }
                                else
                                {
                                    // Flat-roof and vertical holders take the same point shift,
                                    // level placement and rotation about the conductor point as
                                    // the level-based inclined case.
                                    foreach (XYZ point in points)                                                                                   //перебор всех точек с созданными проводниками
                                    {
                                        XYZ pt = point - new XYZ(
                                            (shiftDirection * opusk).X,
                                            (shiftDirection * opusk).Y,
                                            (shiftDirection * opusk).Z
                                            ); //координаты точки с учетом смещения

                                        FamilyInstance familyInstance = doc.Create.NewFamilyInstance(pt, symbol, conductor.ReferenceLevel, StructuralType.NonStructural);   //создаем семейство

                                        if (rotationAngle != 0)
                                        {
                                            XYZ p = pt + (shiftDirection * opusk);
                                            ElementTransformUtils.RotateElement(
                                                doc,
                                                familyInstance.Id,
                                                Line.CreateBound(p, new XYZ(p.X, p.Y, p.Z + .1)),
                                                rotationAngle);
                                        }

                                        // Every holder in this branch gets the level-elevation
                                        // move, whereas plane-hosted inclined holders skip it.
                                        ElementTransformUtils.MoveElement(
                                            doc,
                                            familyInstance.Id,
                                            new XYZ(
                                                0,
                                                0,
                                                -conductor.ReferenceLevel?.Elevation ?? 0));


                                        var result = familyInstance?.get_Parameter(FOP_.Id_проводника.Guid)?.Set((int)conductor.Id.GetValue());
                                        if (familyInstance != null) output.FamilyInstances.Add(familyInstance);
                                    }
                                }
                                // One commit per conductor. Any exception above rolls back all of
                                // this conductor's holders, and processing goes on with the next
                                // conductor.
                                trans.Commit();
                            }
                            catch (Exception ex)
                            {
                                if (trans.HasStarted())
                                {
                                    trans.RollBack();
                                }

                                AppMain.LoggerShow(ex.ToString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception outside the per-conductor transactions ends the loop for the
                    // remaining conductors. The group is still assimilated, so conductors already
                    // committed keep their holders.
                    AppMain.LoggerShow(ex.ToString());
                }
                transGroup.Assimilate();
            }
            AppMain.LoggerShow($"<- {GetName()}");
            // Holders from conductors whose transaction was committed are in
            // output.FamilyInstances.
            return output;
        }
    }
}
