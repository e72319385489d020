/*
 * Rotates hanger family instances in the active document by the angle from handler_14_parameter.
 * The ByOne flag chooses the target: either one hanger the user picks, or every hanger whose
 * linking parameter holds the id of one duct the user picks. A hanger with no host turns about a
 * vertical axis through CommonLibrary.GetRotationPoint. A hanger hosted on a ReferencePlane turns
 * about an axis along the plane's normal. Hangers with any other host are left alone. Cancelling a
 * pick returns null, and every other outcome, including a logged exception, returns an empty
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using SolvoRio.Filters;
using RevitAsync.ExternalEvents;

namespace SolvoRio.Handlers
{
    /// <summary>
    /// External event handler with handler_14_parameter as input and a string as result; Handle
    /// does the work inside the Revit API context.
    /// </summary>
    public class handler_14_turn_derzhateli_on_ducts : SyncGenericExternalEventHandler<handler_14_parameter, string>

    {

        /// <summary>
        /// Returns a fresh instance without copying Uiapp or Doc, which Handle sets again on every
        /// call anyway.
        /// </summary>
        public override object Clone()
        {

            return new handler_14_turn_derzhateli_on_ducts();

        }

        /// <summary>
        /// Adds the handler Id to the name so log entries from separate instances can be told
        /// apart.
        /// </summary>
        public override string GetName()
        {

            return string.Format("handler_14_turn_derzhateli_on_ducts-{0}", Id);

        }

        // Развернуть держатели на воздуховодах
        protected override string Handle(UIApplication uiapp, handler_14_parameter parameter)
        {

            AppMain.LoggerShow(GetName());

            var uidoc = uiapp.ActiveUIDocument;
            // Both properties are overwritten on each call, so they always refer to the document
            // of the most recent run.
            Uiapp = uiapp;
            var doc = uidoc.Document;
            Doc = doc;

            double angle = parameter.AngleRadians;

            // NegativeRotation only flips the sign, so 0.5 radians becomes -0.5 and the rotation
            // direction reverses.
            if (parameter.NegativeRotation)
            {
                angle = -1 * angle;
            }

            var sel = uidoc.Selection;
            var ducts_filter = new ElementOfBICFilter(new List<BuiltInCategory>()
            {
                BuiltInCategory.OST_DuctCurves // воздуховоды
            });

            // The hanger category is given as a raw BuiltInCategory value; the same value is used
            // later to collect every hanger in the document.
            var hangers_filter = new ElementOfBICFilter(new List<BuiltInCategory>()
            {
                (BuiltInCategory)(-2008079) // подвесы
            });




            // Single-hanger mode: one picked hanger is rotated in one transaction.
            if (parameter.ByOne) //выборочно однин элемент
            {
                IList<Reference> pickDucts = null;
                Reference refer = null;

                // PickObject throws when the user cancels the pick; the catch turns that into a
                // null result, which differs from the empty string returned elsewhere.
                try
                {
                    refer = sel.PickObject(ObjectType.Element, hangers_filter, "Указать держатель ");
                    pickDucts = new List<Reference>();
                    pickDucts.Add(refer);
                }
                catch
                {
                    return null;
                }

                // Only FamilyInstance elements are kept, so a picked element of any other class
                // leaves the list empty and the method returns "" without opening a transaction.
                List<FamilyInstance> hangers = new List<FamilyInstance>();
                if (pickDucts != null)
                {
                    foreach (Reference r in pickDucts)
                    {
                        Element element = doc.GetElement(r.ElementId);
                        {
                            if (element is FamilyInstance)
                            {
                                hangers.Add(element as FamilyInstance);
                            }
                        }
                    }
                }
                else
                {
                    return "";
                }


                if (hangers == null)
                {
                    return "";
                }
                if (hangers.Count == 0)
                {
                    return "";
                }

                // All rotations in this mode share one transaction, so they are committed together
                // or rolled back together.
                using (Transaction t = new Transaction(doc, TransactName.DerzhateliPovorot))
                {
                    t.Start();
                    try
                    {
                        foreach (FamilyInstance f in hangers)
                        {
                            // An unhosted hanger turns about an unbound vertical line through its
                            // rotation point.
                            if (f.Host == null)
                            {

                                Line line = Line.CreateUnbound(CommonLibrary.GetRotationPoint(f), XYZ.BasisZ);

                                ElementTransformUtils.RotateElement(doc, f.Id, line, angle);
                            }
                            else
                            {
                                // Only a ReferencePlane host is handled; a hanger on any other
                                // host passes through the loop without being rotated.
                                var plane = f.Host as ReferencePlane;

                                if (plane != null)    //если полка в настенной плоскости, то ось разворота под углом 
                                {
                                    // The rotation axis runs along the host plane's normal, so the
                                    // hanger turns within that plane.
                                    XYZ planeNormal = plane.GetPlane().Normal;
                                    LocationPoint lp = f.Location as LocationPoint;

                                    //засечки на полке при вращения смещаяется в сторону 
                                    double rotationAngle = CommonLibrary.GetXYRotationAngle(f);
                                    XYZ directShift = CommonLibrary.GetShiftDirection(f.Symbol);
                                    double shift = CommonLibrary.GetShift(f.Symbol);
                                    // Rotation about planeNormal by the hanger's XY rotation
                                    // angle, centred on the origin so that it acts on the offset
                                    // vector rather than on a position.
                                    Transform transform = Transform.CreateRotationAtPoint(planeNormal, rotationAngle,
                                        XYZ.Zero);

                                    // The axis point is the hanger's location plus the rotated
                                    // offset of length shift along the plane normal.
                                    XYZ shiftReal = lp.Point + transform.OfPoint(
                                                        new XYZ((planeNormal * shift).X,
                                                            (planeNormal * shift).Y,
                                                            (planeNormal * shift).Z));


                                    XYZ handlePointR = lp.Point + new XYZ((directShift * shift).X,
                                                           (directShift * shift).Y,
                                                           (directShift * shift).Z);

                                    Line line = Line.CreateUnbound(shiftReal, planeNormal);

                                    ElementTransformUtils
                                        .RotateElement(doc, f.Id, line, angle);
                                }
                            }

                        }

                        // The commit comes after the loop, so the picked hanger is rotated only if
                        // nothing in it threw.
                        t.Commit();

                        return "";
                    }
                    catch (Exception ex)
                    {
                        // On an exception the rotation is rolled back and logged, but the method
                        // still returns "", so the caller sees the same result as on success and
                        // only the log shows the failure.
                        t.RollBack();

                        AppMain.LoggerShow(ex.ToString());
                        return "";
                    }
                }
            }
            else
            {

                // Duct mode: the user picks one duct, and every hanger linked to it is rotated.
                IList<Reference> pickDucts = null;
                Reference refer = null;

                try
                {
                    refer = sel.PickObject(ObjectType.Element, ducts_filter, "Указать проводник ");
                    pickDucts = new List<Reference>();
                    pickDucts.Add(refer);
                }
                catch
                {
                    return null;
                }

                // Only a Duct is kept; picking another class leaves the list empty, and the loop
                // below then does nothing.
                List<Duct> ducts = new List<Duct>();
                if (pickDucts != null)
                {
                    foreach (Reference r in pickDucts)
                    {
                        Element element = doc.GetElement(r.ElementId);
                        {
                            if (element is Duct)
                            {
                                ducts.Add(element as Duct);
                            }
                        }
                    }
                }
                else
                {
                    return "";
                }

                // Collects every hanger in the whole document once; each duct's hangers are then
                // chosen from this list.
                FilteredElementCollector collector = new FilteredElementCollector(doc);

                var hangers = collector.OfClass(typeof(FamilyInstance))
                    .Cast<FamilyInstance>()
                    .Where(s => s.Category.Id.IntegerValue == (int)(BuiltInCategory)(-2008079)).ToList();

                // With no hangers in the document the method returns "" before any transaction
                // group is started.
                if (hangers == null)
                {
                    return "";
                }
                if (hangers.Count == 0)
                {
                    return "";
                }


                // A transaction group wraps the per-duct transactions so that Assimilate later
                // merges them into one undo step.
                using (TransactionGroup group = new TransactionGroup(doc, TransactName.DerzhateliPovorot))
                {
                    group.Start();

                    try
                    {
                        foreach (Duct d in ducts)
                        {
                            // Ducts whose location is not a curve, or whose curve is not a
                            // straight line, are skipped.
                            var locationCurve = d.Location as LocationCurve;

                            if (locationCurve != null)
                            {
                                var line = locationCurve.Curve as Line;

                                if (line != null)
                                {
                                    var start = line.GetEndPoint(0);
                                    var end = line.GetEndPoint(1);

                                    // The endpoints are reordered so start is the lower one;
                                    // endpoints at Z 10 and 3 give start at Z 3.
                                    if (start.Z > end.Z)
                                    {
                                        start = line.GetEndPoint(1);
                                        end = line.GetEndPoint(0);
                                    }

                                    line = Line.CreateBound(start, end);

                                    List<FamilyInstance> hangersConnected = new List<FamilyInstance>();

                                    foreach (FamilyInstance fi in hangers)
                                    {
                                        // The hanger-to-duct link is a shared parameter read by
                                        // GUID. A hanger without it reads as 0 and matches only a
                                        // duct whose id integer is 0.
                                        if ((fi.get_Parameter(new Guid("6fe58d68-4afc-4e3d-866e-6a69aaaa13cc"))?.AsInteger() ?? 0) == d.Id.IntegerValue)
                                        {
                                            hangersConnected.Add(fi);
                                        }
                                    }

                                    // A transaction is opened only when at least one hanger is
                                    // linked to this duct.
                                    if (hangersConnected.Count != 0)
                                    {
                                        // One transaction per duct: a failure rolls back only that
                                        // duct's hangers, is logged, and the loop goes on to the
                                        // next duct.
                                        using (Transaction t = new Transaction(doc, TransactName.DerzhateliPovorot))
                                        {
                                            t.Start();
                                            try
                                            {
                                                foreach (FamilyInstance f in hangersConnected)
                                                {
                                                    // Same axis rules as in single-hanger mode: vertical
                                                    // through the rotation point when unhosted, along
                                                    // the plane normal when hosted on a ReferencePlane.
                                                    if (f.Host == null)
                                                    {

                                                        Line lineR = Line.CreateUnbound(CommonLibrary.GetRotationPoint(f), XYZ.BasisZ);

                                                        ElementTransformUtils.RotateElement(doc, f.Id, lineR, angle);
                                                    }
                                                    else
                                                    {
                                                        var plane = f.Host as ReferencePlane;

                                                        if (plane != null)    //если полка в настенной плоскости, то ось разворота под углом 
                                                        {
                                                            XYZ planeNormal = plane.GetPlane().Normal;
                                                            LocationPoint lp = f.Location as LocationPoint;

                                                            //засечки на полке при вращения смещаяется в сторону 
                                                            double rotationAngle = CommonLibrary.GetXYRotationAngle(f);
                                                            XYZ directShift = CommonLibrary.GetShiftDirection(f.Symbol);

                                                            double shift = CommonLibrary.GetShift(f.Symbol);
                                                            Transform transform = Transform.CreateRotationAtPoint(planeNormal, rotationAngle,
                                                                XYZ.Zero);

                                                            XYZ shiftReal = lp.Point + transform.OfPoint(
                                                                new XYZ((planeNormal * shift).X,
                                                                    (planeNormal * shift).Y,
                                                                    (planeNormal * shift).Z));

                                                            //повернутые засечки в точке отсчета
                                                            XYZ handlePointR = lp.Point + new XYZ((directShift * shift).X,
                                                                                   (directShift * shift).Y,
                                                                                   (directShift * shift).Z);

                                                            Line lineR = Line.CreateUnbound(shiftReal, planeNormal);

                                                            ElementTransformUtils
                                                                .RotateElement(doc, f.Id, lineR, angle);
                                                        }
                                                    }

                                                }

                                                t.Commit();
                                            }
                                            catch (Exception ex)
                                            {
                                                t.RollBack();
                                                AppMain.LoggerShow(ex.ToString());
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                    }

                    // Merges the committed per-duct transactions into a single entry named
                    // TransactName.DerzhateliPovorot.
                    group.Assimilate();

                    return "";
                }

            }


        }

        /// <summary>
        /// Private; set from the uiapp argument on each run.
        /// </summary>
        private UIApplication Uiapp { get; set; }

        /// <summary>
        /// Public; holds the document of the most recent run after Handle returns.
        /// </summary>
        public Document Doc { get; set; }




    }

}
