/*
 * Splits one picked duct into shorter ducts and places a chosen duct-fitting family as a
 * compensator in each gap between them, all inside one undoable transaction group. The user picks
 * a duct, and the fitting type is looked up by the family and type names passed in the parameter.
 * The duct's line is cut at points spaced by the parameter's fitting distance. A new duct is
 * created for each span, shortened so that neighbouring ducts are separated by the family's
 * connector distance, and a compensator is rotated into the duct's direction at each interior
 * point. Later transactions then connect the compensators to the new ducts, delete the original,
 * reattach the fittings it was joined to and add elbows at right-angle meetings.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using static LightningProtection.CommonLibrary;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI.Selection;
using System.Linq;
using LightningProtection.Filters;
using Ookii.Dialogs.Wpf;
using RevitAsync.ExternalEvents;

namespace LightningProtection.Handlers
{
    /// <summary>
    /// External-event handler that reads distances, placement flags and the fitting type from
    /// handler_17_parameter and returns a short status string.
    /// </summary>
    public class handler_17_place_compensators : SyncGenericExternalEventHandler<handler_17_parameter, string>
    {
        /// <summary>
        /// Returns a new handler with no state; Uiapp and Doc are assigned again at the start of
        /// every Handle call.
        /// </summary>
        public override object Clone()
        {
            return new handler_17_place_compensators();
        }

        /// <summary>
        /// The runtime type name, which the entry and exit log lines print.
        /// </summary>
        public override string GetName()
        {
            return GetType().Name;
        }

        /// <summary>
        /// Set from the uiapp argument of the latest Handle call.
        /// </summary>
        private UIApplication Uiapp { get; set; }
        /// <summary>
        /// The document of the latest Handle call, kept so it stays readable from outside the
        /// handler.
        /// </summary>
        public Document Doc { get; set; }
        /// <summary>
        /// Returns "esc" if the pick was cancelled and an empty string in every other case,
        /// including when nothing is built.
        /// </summary>
        protected override string Handle(UIApplication uiapp, handler_17_parameter parameter)
        {
            AppMain.LoggerShow($"-> {GetName()}");
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;


            Document doc = uidoc.Document;
            Doc = doc;
            string windowlog = string.Empty;
            // Lengths are compared in feet, Revit's internal unit, so ducts shorter than 1000 mm
            // are left alone.
            double min_length = 1000.MMIntoFeet();
            // Both spacings come in the same internal feet as the duct length, which is why the
            // log lines convert them with FeetIntoMM.
            double distance_btw_fittings = parameter.DistanceBtwFittings;
            double distance_btw_connectors = parameter.DistanceBtwConnectors;
            Selection sel = uidoc.Selection;

            if (sel is null) return windowlog;
            IList<Reference> lstRefs = null;
            try
            {
                // ElementOfBICFilter restricts the pick to the duct-curve category; the single
                // reference is wrapped in a list so the loop below can process it.
                List<BuiltInCategory> parameter_element_categories = new List<BuiltInCategory> { BuiltInCategory.OST_DuctCurves };
                ISelectionFilter parameter_element_class_filter = new ElementOfBICFilter(parameter_element_categories);
                Reference duct_ref = sel.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, parameter_element_class_filter, "Указать проводник ");
                lstRefs = new List<Reference>();
                lstRefs.Add(duct_ref);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException ex) 
            {
                // After a cancel lstRefs stays null, so the method exits at the lstRefs check and
                // returns "esc".
                windowlog += "esc";
                AppMain.LoggerShow(ex.ToString());
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
                // Any other pick error ends the command with an empty status and with the model
                // unchanged.
                return windowlog;
            }


            //выбираем семейство соединителя
            FamilySymbol symboFitting = new FilteredElementCollector(doc)
                      .OfClass(typeof(FamilySymbol))
                      .Cast<FamilySymbol>()
                      .Where(s => s.Category.Id.GetValue() == (long)BuiltInCategory.OST_DuctFitting)
                      .Where(s => s.FamilyName.Equals(parameter.FamilySymbolFitting.FamilyName))
                      .Where(s => s.Name.Equals(parameter.FamilySymbolFitting.Name))
                      .ToList()
                      .FirstOrDefault();





            // The fitting type must match the parameter on category, family name and type name;
            // with no match nothing is built.
            FamilySymbol family_symbol = symboFitting;
            if (family_symbol is null) return windowlog;
            if (lstRefs is null) return windowlog;

            // Groups every transaction below, including one per duct span and one per compensator,
            // so that Assimilate turns them into a single undo step.
            using (TransactionGroup tg = new TransactionGroup(doc, TransactName.CompensatorsCreate))
            {
                tg.Start();

                foreach (Reference duct_ref in lstRefs)
                {
                    Element e = doc.GetElement(duct_ref.ElementId);

                    // References that do not resolve to a Duct are skipped, but the group is still
                    // assimilated.
                    if (e is Duct selected_duct)
                    {
                        List<Duct> selected_ducts = new List<Duct>();
                        selected_ducts.Add(selected_duct);
                        List<Duct> created_ducts = new List<Duct>();
                        List<Duct> otheres_ducts = new List<Duct>();
                        List<FamilyInstance> connected_fitting = new List<FamilyInstance>();

                        // Every duct fitting in the document is collected as the candidate pool
                        // for GetConnectedFitting.
                        FilteredElementCollector fittings = new FilteredElementCollector(doc)
                                                    .OfCategory(BuiltInCategory.OST_DuctFitting);

                        List<FamilyInstance> lightning_protection_fittings = new List<FamilyInstance>();
                        foreach (Element element in fittings)
                        {
                            if (element is FamilyInstance fitting)
                                lightning_protection_fittings.Add(fitting);
                        }




                        

                        // Every duct in the document is collected as the candidate pool for
                        // GetConnectedDucts.
                        FilteredElementCollector collector = new FilteredElementCollector(doc)
                                                .OfCategory(BuiltInCategory.OST_DuctCurves);
                        List<Duct> ducts_collector = new List<Duct>();
                        foreach (Element element in collector)
                        {
                            if(element is Duct duct) ducts_collector.Add(duct);
                        }

                        foreach (Duct sd in selected_ducts)
                        {
                            IEnumerable<FamilyInstance> c = GetConnectedFitting(sd, lightning_protection_fittings);
                            foreach (FamilyInstance f in c)
                            {
                                connected_fitting.Add(f);
                            }
                        }
                        // GetDistinctFamilyInstanes reduces the collected fittings to distinct
                        // instances before they are logged and used to find the neighbouring
                        // ducts.
                        connected_fitting = GetDistinctFamilyInstanes(connected_fitting).ToList();
                        for (int cf = 0; cf < connected_fitting.Count; cf++)
                        {
                            AppMain.LoggerShow($"connectedFitting[{cf}]: {connected_fitting[cf].Id.GetValue()}");
                        }
                        // otheres_ducts holds the ducts found through those fittings; later it
                        // supplies the free ends that may need elbows.
                        otheres_ducts = GetConnectedDucts(connected_fitting, ducts_collector).ToList();

                        for (int cd = 0; cd < otheres_ducts.Count; cd++)
                        {
                            AppMain.LoggerShow($"connectedDucts[{cd}]: {otheres_ducts[cd].Id.GetValue()}");
                        }

                        //если воздуховод соединен с выделенным, то его удаляем
                        List<Duct> created_elbow = new List<Duct>();
                        // The selected duct can come back from GetConnectedDucts through its own
                        // fittings, so its entries are gathered first and removed after the loop;
                        // removing them inside the foreach would invalidate the enumerator.
                        foreach (Duct sd in selected_ducts)
                        {
                            foreach (Duct d in otheres_ducts)
                            {
                                if (sd.Id.GetValue() == d.Id.GetValue()) created_elbow.Add(d);
                            }
                        }
                        foreach (Duct d in created_elbow)
                        {
                            otheres_ducts.Remove(d);
                        }

                        // list_points holds the cut points along the duct and created_fittings
                        // holds the placed compensators; both are read by the later transactions.
                        List<XYZ> list_points = new List<XYZ>();
                        List<XYZ> list_normals = new List<XYZ>();
                        List<FamilyInstance> created_fittings = new List<FamilyInstance>();

                        // Errors anywhere in splitting or placing are logged here; the connect,
                        // delete and elbow transactions still run with whatever was created.
                        try
                        {
                        

                        foreach (Duct su in selected_ducts)
                        {
                            // Only ducts whose location is a straight line are split.
                            LocationCurve locationCurve = su.Location as LocationCurve;
                            if (locationCurve is null) continue;
                            Line line = locationCurve.Curve as Line;
                            if (line is null) continue;

                            // Reversing the line makes the spacing start at the other end, which
                            // moves the leftover length to the opposite end.
                            if (parameter.StartOtherSide) line = line.CreateReversed() as Line;

                            if (line.Length < min_length) continue;

                            XYZ p0 = line.GetEndPoint(0);
                            XYZ p1 = line.GetEndPoint(1);

                            XYZ direction = line.Direction;
                            double line_length = line.Length;
                            double angle = direction.AngleTo(XYZ.BasisZ);
                            double angleX = direction.AngleTo(XYZ.BasisX);
                            double angleGraduce = (angle / Math.PI * 180);
                            // Diagnostic values, with lengths converted to millimetres and the
                            // angle to degrees.
                            AppMain.LoggerShow($"угол: {angle / Math.PI * 180}");
                            AppMain.LoggerShow($"длина: {line.Length.FeetIntoMM()}");
                            AppMain.LoggerShow($"расстояние между проводниками: {distance_btw_fittings.FeetIntoMM()}");
                            AppMain.LoggerShow($"расстояние между коннекторами в семействе: {distance_btw_connectors.FeetIntoMM()}");
                            AppMain.LoggerShow($"минимальная длина проводника: {min_length.FeetIntoMM()}");

                            AppMain.LoggerShow($"symboFitting.Name: {symboFitting?.Name}");

                            if (family_symbol is null) continue;

                            // Number of whole spacings that fit in the length; the 0.00001 stops a
                            // length that is an exact multiple from truncating one short through
                            // rounding. Example: 10 m with 3 m spacing gives 3, and rest_part is 1
                            // m. A zero spacing makes the quotient infinite, Convert.ToInt32
                            // throws and the outer catch logs it.
                            int count_part = Convert.ToInt32(Math.Truncate((line_length / distance_btw_fittings) + 0.00001));
                            double rest_part = line_length - count_part * distance_btw_fittings;
                            AppMain.LoggerShow($"rest_part: {rest_part.FeetIntoMM()}");
                            list_points.Add(line.GetEndPoint(0));
                            // Interior points are taken at i·spacing, or shifted by half the rest
                            // when Center is set. Example: 10 m with 3 m spacing gives 3 and 6 m,
                            // or 3.5 and 6.5 m. Evaluate with true takes the fraction of the
                            // length.
                            if (parameter.Center)
                            {
                                for (int i = 1; i < count_part; i++)
                                {
                                    list_points.Add(line.Evaluate((rest_part / 2 + (distance_btw_fittings * i)) / line_length, true));
                                }
                            }
                            else
                            {
                                // Without Center the whole remainder ends up in the last span:
                                // 0–3, 3–6, 6–10 m in the example.
                                for (int i = 1; i < count_part; i++)
                                {
                                    list_points.Add(line.Evaluate((distance_btw_fittings * i) / line_length, true));
                                }
                            }

                            // With the start and end points added, N points give N−1 spans; when
                            // count_part is 0 or 1 there is one span and no compensator.
                            list_points.Add(line.GetEndPoint(1));

                            //создаем в центре точек воздуховод

                            Element ds = new FilteredElementCollector(doc)
                                        .OfCategory(BuiltInCategory.OST_DuctSystem).ToArray().FirstOrDefault();
                            // ds is the first element found in the duct-system category, and its
                            // id is passed to Duct.Create; if none exists, each span fails inside
                            // its own try and is rolled back.
                            try
                            {

                                for (int i = 1; i < list_points.Count; i++)
                                {
                                    // Each span gets its own transaction, so a failing span is
                                    // rolled back alone and the others remain.
                                    using (Transaction t = new Transaction(doc))
                                    {
                                        t.Start($"делаем воздуховод {i}");
                                        try
                                        {


                                            // Interior ends are pulled in by half the connector
                                            // distance, so adjacent new ducts are separated by
                                            // exactly that distance. Example: a 3 m span with 200
                                            // mm connectors runs from 0.1 m to 2.9 m. The first
                                            // span keeps the original start and the last span
                                            // keeps the original end.
                                            Line l = Line.CreateBound(list_points[i - 1], list_points[i]);
                                            line_length = l.Length;
                                            XYZ p00 = l.Evaluate((distance_btw_connectors / 2) / line_length, true);
                                            if (i == 1) p00 = l.Evaluate((0.MMIntoFeet()) / line_length, true);

                                            XYZ p01 = l.Evaluate((line_length - distance_btw_connectors / 2) / line_length, true);
                                            if (i == list_points.Count - 1) p01 = l.Evaluate((line_length - 0.MMIntoFeet()) / line_length, true);

                                            // The new duct takes the selected duct's type and
                                            // level and sits on the same line between p00 and p01.
                                            Duct air = Duct.Create(doc, ds.Id, su.DuctType.Id, su.ReferenceLevel.Id, p00, p01);

                                            // Flow, width and height are copied from the original;
                                            // a missing source parameter sets 1 instead.
                                            air?.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM)?.Set(su.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM)?.AsDouble() ?? 1);
                                            air?.get_Parameter(BuiltInParameter.RBS_DUCT_WIDTH_PARAM)?.Set(su.get_Parameter(BuiltInParameter.RBS_DUCT_WIDTH_PARAM)?.AsDouble() ?? 1);
                                            air?.get_Parameter(BuiltInParameter.RBS_DUCT_HEIGHT_PARAM)?.Set(su.get_Parameter(BuiltInParameter.RBS_DUCT_HEIGHT_PARAM)?.AsDouble() ?? 1);

                                            created_ducts.Add(air);
                                            t.Commit();
                                        }
                                        catch (Exception ex)
                                        {
                                            // Only this span is discarded; created_ducts then
                                            // holds fewer ducts than there are spans.
                                            AppMain.LoggerShow(ex.ToString());
                                            t.RollBack();
                                        }

                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                AppMain.LoggerShow(ex.ToString());
                            }
                            try
                            {


                                // Compensators go only at interior points. Example: 4 points give
                                // i = 1 and 2. created_ducts[i] is read only to confirm a straight
                                // location; when spans failed, the index can run past the list and
                                // the catch below stops placement.
                                for (int i = 1; i < list_points.Count - 1; i++)
                                {
                                    LocationCurve locationCurv1 = created_ducts[i].Location as LocationCurve;
                                    if (locationCurv1 is null) continue;
                                    Line line1 = locationCurv1.Curve as Line;


                                    if (line1 is null) continue;
                                    // The direction comes from the original, possibly reversed,
                                    // line, so every compensator on this duct is oriented the same
                                    // way.
                                    XYZ direction22 = line.Direction;
                                    double angleZRotate = 0;
                                    double angleCurve = 0;
                                    XYZ axis_curve_element = new XYZ(0, -1, 0);
                                    // For a vertical duct only a ±90° tilt about the −Y axis is
                                    // used, and no plane is built, because three points on a
                                    // vertical line would be collinear. Upward gives −90° and
                                    // downward gives +90°.
                                    if (direction22.DistanceTo(XYZ.BasisZ) < 0.00001)
                                    {
                                        angleCurve = -(Math.PI / 2);
                                    }
                                    else if (direction22.DistanceTo(-XYZ.BasisZ) < 0.00001)
                                    {
                                        angleCurve = (Math.PI / 2);
                                    }
                                    else
                                    {
                                        // Yaw is the angle of the horizontal projection from +X,
                                        // signed by Y. Example: (0,1,0) gives +90° and (1,−1,0)
                                        // gives −45°. A zero Y counts as positive.
                                        int sign = Math.Sign(direction22.Y);
                                        if (sign == 0) sign = 1;
                                        angleZRotate = new XYZ(direction22.X, direction22.Y, 0).AngleTo(XYZ.BasisX) * sign;

                                        int sign1 = Math.Sign(direction22.Z);
                                        if (sign1 == 0) sign1 = 1;
                                        //плоскость, проходящая через 3 точки, координаты нормали
                                        Plane p = Plane.CreateByThreePoints(line.GetEndPoint(0), line.GetEndPoint(1), new XYZ(line.GetEndPoint(1).X, line.GetEndPoint(1).Y, line.GetEndPoint(1).Z >= 0 ? line.GetEndPoint(1).Z - 1 : line.GetEndPoint(1).Z + 1));
                                        // The plane passes through both endpoints and a point one
                                        // foot below (or above) the end, so it is vertical and
                                        // contains the duct; its horizontal normal is the tilt
                                        // axis.
                                        axis_curve_element = p.Normal;

                                        // Tilt is the angle between the direction and its
                                        // horizontal projection, negated and signed by Z. Example:
                                        // a duct rising at 30° gives −30°.
                                        angleCurve = -direction22.AngleTo(new XYZ(direction22.X, direction22.Y, 0)) * sign1;


                                    }



                                    // Each compensator has its own transaction, so one failed
                                    // placement does not undo the others.
                                    using (Transaction t = new Transaction(doc))
                                    {
                                        t.Start($"ставим компенсатор {i}");
                                        try
                                        {
                                            AppMain.LoggerShow($"ставим компенсатор в точке:{list_points[i].Print()}: ");
                                            // A family symbol has to be active before
                                            // NewFamilyInstance can place it.
                                            if (!(family_symbol.IsActive)) family_symbol.Activate();
                                            FamilyInstance instance = doc.Create.NewFamilyInstance(list_points[i], family_symbol, su.ReferenceLevel, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);

                                            if (instance is not null)
                                            {
                                                XYZ point2 = list_points[i];
                                                // Yaw is applied about a vertical axis through the
                                                // cut point, and the axis line's short length only
                                                // fixes its direction.
                                                ElementTransformUtils.RotateElement(doc, instance.Id, Line.CreateBound(point2, new XYZ(point2.X, point2.Y, point2.Z + 0.1)), angleZRotate);
                                                // Shifts the instance down by the reference level's
                                                // elevation. Example: a level at 3 m lowers it by 3
                                                // m before the tilt.
                                                ElementTransformUtils.MoveElement(doc, instance.Id, new XYZ(0, 0, -su.ReferenceLevel.Elevation));
                                                // The tilt is skipped when it is negligible, which
                                                // covers horizontal ducts.
                                                if (Math.Abs(angleCurve) > 0.0001) ElementTransformUtils.RotateElement(doc, instance.Id, Line.CreateUnbound(point2, axis_curve_element), angleCurve);
                                                // The original duct's id is written as an integer
                                                // into the fitting's FOP_.Id_проводника parameter
                                                // when that parameter exists.
                                                bool? c = instance.get_Parameter(FOP_.Id_проводника.Guid)?.Set((int)su.Id.GetValue());
                                                created_fittings.Add(instance);
                                            }
                                            t.Commit();
                                        }
                                        catch (Exception ex)
                                        {
                                            AppMain.LoggerShow(ex.ToString());
                                            // HasStarted guards the rollback when the failure
                                            // occurred before or during Start.
                                            if (t.HasStarted())
                                            {
                                                t.RollBack();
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
                        catch (Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }
                        // Each compensator connector is joined to the connector that GetConnector
                        // returns from the new ducts, using a 5 mm tolerance.
                        using (Transaction strans = new Transaction(doc, TransactName.JoinFittings))
                        {
                            strans.Start();
                            try
                            {
                                foreach (FamilyInstance f in created_fittings)
                                {
                                    AppMain.LoggerShow($"{f.Id.GetValue()}");
                                    ConnectorManager cfmanager = f.MEPModel.ConnectorManager;
                                    foreach (Connector c in cfmanager.Connectors)
                                    {
                                        Connector connector = GetConnector(c, created_ducts, 5.MMIntoFeet());
                                        if (connector is not null)
                                        {
                                            c.ConnectTo(connector);
                                        }
                                    }

                                }

                                strans.Commit();
                            }
                            catch (Exception ex)
                            {
                                AppMain.LoggerShow(ex.ToString());
                                if (strans.HasStarted())
                                {
                                    strans.RollBack();
                                }
                            }
                        }
                        // The original duct is removed only after the new spans are in place.
                        using (Transaction ductsDelete = new Transaction(doc, TransactName.DuctsDelete))
                        {
                            ductsDelete.Start();
                            try
                            {
                                List<ElementId> list_delete = new List<ElementId>();
                                FilteredElementCollector fittings_collector = new FilteredElementCollector(doc)
                                            .OfCategory(BuiltInCategory.OST_DuctFitting);
                                List<FamilyInstance> ducts_instances = new List<FamilyInstance>();
                                foreach (Element elem in fittings_collector)
                                {
                                    if (elem is FamilyInstance fitting)
                                        ducts_instances.Add(fitting);
                                }
                                // The original is deleted only when every span was created.
                                // Example: 4 points need 3 ducts. Otherwise list_delete stays
                                // empty and nothing is deleted.
                                if (created_ducts.Count > 0 && created_ducts.Count == list_points.Count - 1)
                                foreach (Duct d in selected_ducts)
                                {
                                    list_delete.Add(d.Id);
                                }
                                AppMain.LoggerShow($"will be deleted:");
                                foreach (ElementId el in list_delete)
                                {
                                    AppMain.LoggerShow($"{el.GetValue()}");
                                }


                                doc.Delete(list_delete);


                                ductsDelete.Commit();
                            }
                            catch (Exception ex)
                            {
                                AppMain.LoggerShow(ex.ToString());
                                if (ductsDelete.HasStarted())
                                {
                                    ductsDelete.RollBack();
                                }
                            }
                        }

                        // Deleting the original frees the connectors of the fittings it was joined
                        // to; each free one is connected to a free end of a new duct that lies
                        // within 40 mm.
                        using (Transaction strans = new Transaction(doc, TransactName.CreateFittings))
                        {
                            strans.Start();
                            try
                            {
                                foreach (FamilyInstance item in connected_fitting)
                                {
                                    MEPModel model = item.MEPModel;
                                    if (model is null) continue;
                                    ConnectorManager cfmanager = model.ConnectorManager;
                                    if (cfmanager is null) continue;
                                    ConnectorSet connectorSet = cfmanager.Connectors;
                                    if (connectorSet is null) continue;
                                    foreach (Connector c in connectorSet)
                                    {
                                        if (c.IsConnected) continue;
                                        foreach (Duct duct in created_ducts)
                                        {
                                            ConnectorManager manager = duct.ConnectorManager;
                                            if (manager is null) continue;
                                            ConnectorSet set = manager.Connectors;
                                            foreach (Connector item1 in set)
                                            {
                                                if (item1.IsConnected) continue;
                                                // The 40 mm tolerance matters because the new ducts'
                                                // outer ends sit on the original endpoints, where
                                                // those fittings' connectors were.
                                                if (item1.Origin.DistanceTo(c.Origin) < 40.MMIntoFeet())
                                                {
                                                    // Each connection attempt has its own catch, so one
                                                    // refused join does not roll back the others.
                                                    try
                                                    {
                                                        item1.ConnectTo(c);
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

                                strans.Commit();
                            }
                            catch (Exception ex)
                            {
                                AppMain.LoggerShow(ex.ToString());
                                if (strans.HasStarted())
                                {
                                    strans.RollBack();
                                }
                            }
                        }

                        // Free ends of the new ducts and of the neighbouring ducts are matched
                        // with free new-duct connectors within 40 mm, and an elbow is inserted
                        // where the two meet at a right angle.
                        using (Transaction elbowTransaction = new Transaction(doc, TransactName.CreateElbowFittings))
                        {
                            elbowTransaction.Start();
                            try
                            {
                                List<Duct> all_ducts1 = new List<Duct>();

                                foreach (Duct d in created_ducts)
                                {
                                    all_ducts1.Add(d);
                                }
                                foreach (Duct d in otheres_ducts)
                                {
                                    all_ducts1.Add(d);
                                }
                                foreach (Duct s in all_ducts1)
                                {
                                    LocationCurve locationCurve = s.Location as LocationCurve;
                                    if (locationCurve is null) continue;
                                    Line line = locationCurve.Curve as Line;
                                    if (line is null) continue;
                                    XYZ direction22 = line.Direction;
                                    try
                                    {
                                        ConnectorManager connectorManager = s.ConnectorManager;
                                        ConnectorSet cs = connectorManager.Connectors;
                                        foreach (Connector c in cs)
                                        {
                                            if (c.IsConnected) continue;
                                            Connector connector = GetConnector(c, created_ducts, 40.MMIntoFeet());
                                            if (connector is not null && !connector.IsConnected)
                                            {
                                                bool? vectorIsOpposite = connector.CoordinateSystem.BasisZ.IsAlmostEqualTo(-c.CoordinateSystem.BasisZ);

                                                // The test is a connector Z-axis angle of π/2 within
                                                // 0.0001. Example: +X against +Y passes, while
                                                // opposed collinear ends at π do not.
                                                var angle = Math.Abs((connector.CoordinateSystem.BasisZ.AngleTo(c.CoordinateSystem.BasisZ) - Math.PI / 2));
                                                if (angle < 0.0001)
                                                {
                                                    try
                                                    {
                                                        // A failed elbow is logged and the loop moves on to
                                                        // the remaining connectors.
                                                        FamilyInstance fitting = doc.Create.NewElbowFitting(c, connector);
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

                                }

                                elbowTransaction.Commit();
                            }
                            catch (Exception ex)
                            {
                                AppMain.LoggerShow(ex.ToString());
                                if (elbowTransaction.HasStarted())
                                {
                                    elbowTransaction.RollBack();
                                }
                            }
                        }
                    }
                }
                // Merges every committed transaction above into one undo entry, which includes
                // spans and compensators whose later steps failed.
                tg.Assimilate();
            }



            AppMain.LoggerShow($"<- {GetName()}");
            
            return windowlog;
        }
    }
}
