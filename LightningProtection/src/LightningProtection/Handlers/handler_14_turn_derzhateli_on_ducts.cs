/*
 * Rotates holder instances of the security-device category by the parameter angle, with the sign
 * flipped when NegativeRotation is set. With ByOne, the user picks a single holder and it is
 * rotated in one transaction. Otherwise the user picks one duct, and every security-device
 * instance whose conductor-id parameter equals that duct's id is rotated. That work uses a
 * transaction per duct inside a group that is assimilated into one undo step. Unhosted holders
 * turn about a vertical axis. Holders hosted on a reference plane turn about the plane normal. The
 * result is an empty string, or "esc" after a cancelled pick.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.UI.Selection.Event;
using LightningProtection.Filters;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using RevitAsync.ExternalEvents;
using ApplicationServices = Autodesk.Revit.ApplicationServices;
using DB = Autodesk.Revit.DB;

namespace LightningProtection.Handlers
{

    public class handler_14_turn_derzhateli_on_ducts :
        SyncGenericExternalEventHandler<handler_14_parameter, string>
    {
        /// <summary>
        /// A new instance starts with Uiapp and Doc unset; state from a previous run is not copied.
        /// </summary>
        public override object Clone() => new handler_14_turn_derzhateli_on_ducts();
        public override string GetName() => this.GetType().Name ?? "";
        /// <summary>
        /// Uiapp and Doc are reassigned on every Handle call and are not read elsewhere in this
        /// class.
        /// </summary>
        private UIApplication? Uiapp { get; set; }
        public Document Doc { get; set; }

        protected override string Handle(UIApplication uiapp, handler_14_parameter parameter)
        {
            AppMain.LoggerShow("-> " + GetName());

            // ex is the value returned on every path shown. It stays empty unless a pick is
            // cancelled, which appends "esc".
            string ex = string.Empty;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            Document doc = uidoc.Document;
            Doc = doc;
            double angleRadians = parameter.AngleRadians;
            // For example, 30 degrees gives 0.5236 rad, or -0.5236 rad when NegativeRotation is
            // true.
            angleRadians = angleRadians * (parameter.NegativeRotation ? -1 : 1);

            Selection sel = uidoc.Selection;
            // Conductor limits the duct pick and Holder limits the holder pick; each is handed to
            // PickObject as its selection filter.
            ElementOfBICFilter Conductor = new ElementOfBICFilter(new List<BuiltInCategory> { BuiltInCategory.OST_DuctCurves });
            ElementOfBICFilter Holder = new ElementOfBICFilter(new List<BuiltInCategory> { BuiltInCategory.OST_SecurityDevices });
            try
            {
                // Single-holder path: the user picks a holder directly, and no duct lookup is
                // done.
                if (parameter.ByOne)
                {
                    IList<Reference> pickElement = null;
                    Reference piked_el = null;
                    // On Esc, pickElement stays null and ex becomes "esc", so the null check below
                    // returns "esc". Any other pick error returns at once with an empty string.
                    try
                    {
                        piked_el = sel.PickObject(ObjectType.Element, Holder, "Указать держатель ");
                        pickElement = new List<Reference>();
                        pickElement.Add(piked_el);
                    }
                    catch (Autodesk.Revit.Exceptions.OperationCanceledException c) { ex += "esc"; AppMain.LoggerShow(c.ToString() ?? ""); }
                    catch (Exception c)
                    {
                        AppMain.LoggerShow(c.ToString());
                        return ex;
                    }
                    List<FamilyInstance>? holders = new List<FamilyInstance>();
                    if (pickElement != null)
                    {
                        foreach (var item in pickElement)
                        {
                            Element elem = doc.GetElement(item.ElementId);
                            // Picked elements that are not family instances are left out, which
                            // can leave the list empty.
                            if (elem is FamilyInstance comp)
                            {
                                holders.Add(comp);
                            }
                        }
                    }
                    else
                    {
                        return ex;
                    }

                    if (holders == null) return ex;
                    if (holders.Count == 0) return ex;

                    // One transaction for the picked holders, so a failure undoes all of them
                    // together.
                    using (Transaction t = new Transaction(doc, TransactName.DerzhateliPovorot))
                    {
                        t.Start();
                        try
                        {
                            foreach (var holder in holders)
                            {
                                // A holder with no host turns in plan about a vertical line
                                // through the point CommonLibrary.GetRotationPoint supplies.
                                if (holder.Host == null)
                                {
                                    XYZ rotationPoint = CommonLibrary.GetRotationPoint(holder);
                                    Line axis = Line.CreateUnbound(rotationPoint, XYZ.BasisZ);
                                    ElementTransformUtils.RotateElement(doc, holder.Id, axis, angleRadians);
                                }
                                else
                                {
                                    // Holders hosted on anything other than a reference plane are
                                    // left unchanged.
                                    if (holder.Host is ReferencePlane host)
                                    {
                                        Autodesk.Revit.DB.Plane hostPlane = host.GetPlane();
                                        XYZ hostPlaneNormal = hostPlane.Normal;

                                        if (holder.Location is LocationPoint locationPoint)
                                        {
                                            double xyRotationAngle = CommonLibrary.GetXYRotationAngle(holder);
                                            XYZ shiftDirection = CommonLibrary.GetShiftDirection(holder.Symbol);
                                            double shiftLength = CommonLibrary.GetShift(holder.Symbol);

                                            // The transform rotates about the plane normal through
                                            // the origin. The vector it is applied to lies along
                                            // that same normal, so the rotation leaves it
                                            // unchanged. The resulting point is the location moved
                                            // shiftLength along the normal; for example, normal
                                            // (0,0,1) and shift 0.5 add (0,0,0.5).
                                            Transform transform = Transform.CreateRotationAtPoint(hostPlaneNormal, xyRotationAngle, XYZ.Zero);
                                            XYZ holderShotLocPoint = locationPoint.Point + transform.OfPoint(new XYZ((hostPlaneNormal * shiftLength).X, (hostPlaneNormal * shiftLength).Y, (hostPlaneNormal * shiftLength).Z));
                                            XYZ holderNotRotateLocShotPoint = locationPoint.Point + new XYZ((shiftDirection * shiftLength).X, (shiftDirection * shiftLength).Y, (shiftDirection * shiftLength).Z);
                                            // Because that point lies on the normal line through
                                            // the location point, the axis is that normal line
                                            // through the holder's location.
                                            Line axis = Line.CreateUnbound(holderShotLocPoint, hostPlaneNormal);
                                            ElementTransformUtils.RotateElement(doc, holder.Id, axis, angleRadians);
                                        }
                                    }
                                }
                            }
                            t.Commit();
                        }
                        catch (Exception ex1)
                        {
                            if (t.HasStarted())
                            {
                                t.RollBack();
                            }
                            // Errors are logged only; the caller still gets the current value of
                            // ex.
                            AppMain.LoggerShow(ex1.ToString());
                        }
                    }
                }
                else
                {
                    // Duct path: the user picks one duct, and the holders tied to it are found
                    // through a parameter rather than picked.
                    IList<Reference> pickElement = null;
                    Reference piked_el = null;
                    try
                    {
                        piked_el = sel.PickObject(ObjectType.Element, Conductor, "Указать проводник ");
                        pickElement = new List<Reference>();
                        pickElement.Add(piked_el);
                    }
                    catch (Autodesk.Revit.Exceptions.OperationCanceledException c) { ex += "esc"; AppMain.LoggerShow(c.ToString() ?? ""); }
                    catch (Exception c)
                    {
                        AppMain.LoggerShow(c.ToString());
                        return ex;
                    }
                    // Only Duct elements are kept, so a pick that resolves to another element type
                    // leaves the list empty and no holder is rotated.
                    List<Duct> ducts = new List<Duct>();
                    if (pickElement != null)
                    {
                        foreach (var item in pickElement)
                        {
                            Element elem = doc.GetElement(item.ElementId);
                            if (elem is Duct duct)
                            {
                                ducts.Add(duct);
                            }
                        }
                    }
                    else
                    {
                        return ex;
                    }

                    // Every security-device instance in the model is treated as a candidate
                    // holder.
                    var dos = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance));
                    // The category check compares the numeric id with the built-in category's enum
                    // value. ToList materialises the holders once, so the same list is scanned for
                    // every duct.
                    var docElements = dos?.Cast<FamilyInstance>().Where(s => s.Category.Id.GetValue() == (long)BuiltInCategory.OST_SecurityDevices).ToList();

                    // With no security devices in the model there is nothing to rotate, and
                    // the method returns before any transaction.
                    if (docElements == null) return ex;
                    if (docElements.Count == 0) return ex;

                    List<FamilyInstance> holders = docElements;

                    // The group lets each per-duct transaction commit separately and still appear
                    // as one undo entry once assimilated.
                    using (TransactionGroup tg = new TransactionGroup(doc, TransactName.DerzhateliPovorot))
                    {
                        tg.Start();
                        try
                        {
                            foreach (var duct in ducts)
                            {
                                LocationCurve? lC = duct.Location as LocationCurve;
                                if (lC == null) continue;
                                // Ducts whose location is missing or not a straight line are
                                // skipped.
                                if (!(lC.Curve is Line line)) continue;
                                XYZ startP = line.GetEndPoint(0);
                                XYZ endP = line.GetEndPoint(1);
                                // The end points are ordered so the start is the lower one. For
                                // example, (0,0,10)→(0,0,0) becomes (0,0,0)→(0,0,10).
                                if (startP.Z > endP.Z)
                                {
                                    startP = line.GetEndPoint(1);
                                    endP = line.GetEndPoint(0);
                                }
                                line = Line.CreateBound(startP, endP);

                                List<FamilyInstance> fitted_holders = new List<FamilyInstance>();
                                foreach (FamilyInstance holder in holders)
                                {
                                    // The shared parameter is read by GUID as an integer. A holder
                                    // without it yields null, never matches, and is skipped. A
                                    // value of 12345 matches the duct whose id value is 12345.
                                    int? el_id = holder.get_Parameter(FOP_.Id_проводника.Guid)?.AsInteger();
                                    if (el_id == duct.Id.GetValue()) fitted_holders.Add(holder);
                                }
                                // Ducts with no matching holder open no transaction.
                                if (fitted_holders.Count == 0)
                                {
                                    continue;
                                }
                                // A transaction per duct means a failure rolls back only that
                                // duct's holders; holders of ducts already committed stay rotated.
                                using (Transaction t = new Transaction(doc, TransactName.DerzhateliPovorot))
                                {
                                    t.Start();
                                    try
                                    {
                                        foreach (var holder in fitted_holders)
                                        {
                                            // Same rotation rules as the single-holder path: a
                                            // vertical axis when unhosted, the plane normal when
                                            // hosted on a reference plane.
                                            if (holder.Host == null)
                                            {
                                                XYZ rotationPoint = CommonLibrary.GetRotationPoint(holder);
                                                Line axis = Line.CreateUnbound(rotationPoint, XYZ.BasisZ);
                                                ElementTransformUtils.RotateElement(doc, holder.Id, axis, angleRadians);
                                            }
                                            else
                                            {
                                                if (holder.Host is ReferencePlane host)
                                                {
                                                    Autodesk.Revit.DB.Plane hostPlane = host.GetPlane();
                                                    XYZ hostPlaneNormal = hostPlane.Normal;

                                                    if (holder.Location is LocationPoint locationPoint)
                                                    {
                                                        double xyRotationAngle = CommonLibrary.GetXYRotationAngle(holder);
                                                        XYZ shiftDirection = CommonLibrary.GetShiftDirection(holder.Symbol);
                                                        double shiftLength = CommonLibrary.GetShift(holder.Symbol);

                                                        Transform transform = Transform.CreateRotationAtPoint(hostPlaneNormal, xyRotationAngle, XYZ.Zero);
                                                        XYZ holderShotLocPoint = locationPoint.Point + transform.OfPoint(new XYZ((hostPlaneNormal * shiftLength).X, (hostPlaneNormal * shiftLength).Y, (hostPlaneNormal * shiftLength).Z));
                                                        XYZ holderNotRotateLocShotPoint = locationPoint.Point + new XYZ((shiftDirection * shiftLength).X, (shiftDirection * shiftLength).Y, (shiftDirection * shiftLength).Z);
                                                        Line axis = Line.CreateUnbound(holderShotLocPoint, hostPlaneNormal);
                                                        ElementTransformUtils.RotateElement(doc, holder.Id, axis, angleRadians);
                                                    }
                                                }
                                            }
                                        }
                                        t.Commit();
                                    }
                                    catch (Exception ex1)
                                    {
                                        // Only this duct's transaction is undone; the loop's
                                        // exception is caught here, so the next duct is still
                                        // processed.
                                        if (t.HasStarted())
                                        {
                                            t.RollBack();
                                        }
                                        AppMain.LoggerShow(ex1.ToString());
                                    }
                                }
                            }
                        }
                        catch (Exception ex1)
                        {
                            // Catches errors raised between per-duct transactions, such as while
                            // reading duct geometry. The group is still assimilated afterwards.
                            AppMain.LoggerShow(ex1.ToString());
                        }
                        // Assimilate merges every committed per-duct transaction into a single
                        // undo step named by the group.
                        tg.Assimilate();
                    }
                }
            }
            catch (Exception ex2)
            {
                // Outermost guard: any error not caught above is logged, and the closing log line
                // and return still run.
                AppMain.LoggerShow(ex2.ToString());
            }
            AppMain.LoggerShow("<- " + GetName());

            return ex;
        }
    }
}
