/*
 * Builds lightning protection zone instances between pairs of masts or lightning rods that the
 * user picks in the active view. The user picks elements limited to the security devices category.
 * For the CO and RD methods, it reads each picked instance's location, protection class and
 * height. It then places one instance of parameter.FamilySymbol for each unordered pair, at the
 * pair's midpoint, sized to the horizontal span and turned to follow the line between them. Each
 * pair gets its own transaction, so a failing pair is rolled back without undoing the zones
 * already placed.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using LightningProtection.Filters;
using LightningProtection.Models;
using RevitAsync.ExternalEvents;
using System;
using System.Collections.Generic;
using ISelectionFilter = Autodesk.Revit.UI.Selection.ISelectionFilter;

namespace LightningProtection.Handlers
{
    public class handler_18_2_raschet_zon_zaschiti : SyncGenericExternalEventHandler<handler_18_parameter, FamilyInstance>
    {
        public override object Clone() => new handler_18_2_raschet_zon_zaschiti();
        public override string GetName() => GetType().Name ?? "";
        private UIApplication Uiapp { get; set; }
        public Document Doc { get; set; }

        protected override FamilyInstance Handle(UIApplication uiapp, handler_18_parameter parameter)
        {
            AppMain.LoggerShow("-> " + GetName());
            UIDocument uiDocument = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            Document document = uiDocument.Document;
            Doc = document;

            FamilyInstance? familyInstance = null;
            try
            {
                Selection selection = uiDocument.Selection;
                // A null Selection or a null FamilySymbol ends the method before any prompt or
                // change to the model.
                if (selection == null) return familyInstance;

                if (parameter.FamilySymbol == null) 
                {
                    AppMain.LoggerShow("parameter.FamilySymbol is null");
                    return familyInstance; 
                }

                ElementOfBICFilter elementOfBICFilter = new ElementOfBICFilter(new List<BuiltInCategory>() { BuiltInCategory.OST_SecurityDevices });

                IList<Reference>? references = null;
                try
                {
                    // The filter lets only elements of OST_SecurityDevices be picked.
                    references = selection.PickObjects(Autodesk.Revit.UI.Selection.ObjectType.Element, elementOfBICFilter, "Указать мачты и громоотводы");
                }
                catch { return null; }
                List<PickedElement> pickElements = new List<PickedElement>();

                if (references != null)
                {
                    foreach (var item in references)
                    {
                        var ele = document.GetElement(item.ElementId);
                        // Only family instances are kept, because the location point and the type
                        // parameters read below need a FamilyInstance.
                        if (ele is FamilyInstance familyInstance1) 
                        {
                            var pickelement = new PickedElement()
                            {
                                Id = ele.Id.GetValue(),
                                Element = ele,
                            };
                            pickElements.Add(pickelement);
                        }
                    }
                }
                else
                {
                    return familyInstance;
                }

                // For any method other than CO or RD, no zones are built and the picked elements
                // are ignored.
                if ((parameter.Method == RMethod.CO) || (parameter.Method == RMethod.RD))
                {
                    foreach (var item in pickElements)
                    {
                        if (item.Element is FamilyInstance FI)
                        {
                            // This assumes point-based instances, since the location is cast to
                            // LocationPoint.
                            item.Point = (FI.Location as LocationPoint).Point;

                            if (parameter.Method == RMethod.CO)
                            {
                                // A missing class parameter gives class 0.
                                item.Class = FI.LookupParameter("Класс защиты по СО 153")?.AsInteger() ?? 0;
                            }
                            else if (parameter.Method == RMethod.RD)
                            {
                                item.Class = FI.LookupParameter("Класс защиты по РД 34 А")?.AsInteger() ?? 0;
                            }

                            Parameter heightParameter = FI.Symbol.LookupParameter("ADSK_Размер_Высота");
                            // AsDouble returns Revit internal feet, and multiplying by 304.8 gives
                            // millimetres. For example, 16.4042 ft becomes 5000 mm. Without the
                            // height parameter, the height defaults to 5000 mm.
                            item.H = heightParameter == null ? 5000.0 : heightParameter.AsDouble() * 304.8;
                        }
                    }

                    var ElementFrom2Elements = new List<CreatedElementFrom2Elements>();

                    // Every ordered pair is visited, but the list below skips a pair once its
                    // reverse has produced a zone. With three masts A, B and C, this gives three
                    // zones (A-B, A-C, B-C), not six.
                    foreach (var item1 in pickElements)
                    {
                        foreach (var item2 in pickElements)
                        {
                            if (item1 == item2) continue;

                            bool ok = false;

                            foreach (var item in ElementFrom2Elements)
                            {
                                if ((item.Id1 == item1.Id) && (item.Id2 == item2.Id)) { ok = true; break; }
                                if ((item.Id1 == item2.Id) && (item.Id2 == item1.Id)) { ok = true; break; }
                            }

                            // A pair is recorded only after its instance is created, so if
                            // creating (A,B) fails, the reverse pair (B,A) tries again.
                            if (ok) continue;

                            using (Transaction t = new Transaction(document, TransactName.CreateZonaZaschiti))
                            {
                                t.Start();
                                try
                                {
                                    Line line = Line.CreateBound(item1.Point, item2.Point);
                                    // The normalized parameter 0.5 gives the midpoint of the
                                    // segment, which includes Z.
                                    XYZ point = line.Evaluate(0.5, true);
                                    double angle_radian = line.GetXYRotationAngle();
                                    AppMain.LoggerShow("angle_radian: " + angle_radian.RadiansToDegrees().ToString());
                                    double angle_deg = angle_radian.RadiansToDegrees();

                                    // This is the horizontal distance between the two points in
                                    // millimetres, with Z ignored. For points 10 ft apart in X and
                                    // 0 ft apart in Y, length is 3048 mm.
                                    double length = Math.Sqrt(((item2.Point[1] - item1.Point[1]) * (item2.Point[1] - item1.Point[1])) + ((item2.Point[0] - item1.Point[0]) * (item2.Point[0] - item1.Point[0]))) * 304.8;


                                    // Revit needs a symbol to be active before instances of it can
                                    // be placed.
                                    if (parameter.FamilySymbol.IsActive == false)
                                    { parameter.FamilySymbol.Activate(); }

                                    // The host level is the active view's GenLevel, which can be
                                    // null, for example in views that have no associated level.
                                    var fi = document.Create.NewFamilyInstance(point, parameter.FamilySymbol, document.ActiveView?.GenLevel, StructuralType.NonStructural);

                                    if (document.ActiveView != null)
                                    {
                                        if (document.ActiveView.GenLevel != null)
                                        {
                                            // The free host offset is zeroed only when a level was
                                            // used.
                                            fi?.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM)?.Set(0);
                                        }
                                    }

                                    if (fi != null)
                                    {
                                        // Lengths are turned back into feet here, so 3048 mm sets
                                        // L to 10 ft.
                                        fi.LookupParameter("L")?.Set(length / 304.8);

                                        if (parameter.Method == RMethod.CO)
                                        {
                                            // The zone takes its protection class from the first
                                            // element of the pair only.
                                            fi.LookupParameter("Класс защиты")?.Set(item1.Class);
                                        }
                                        else if (parameter.Method == RMethod.RD)
                                        {
                                            fi.LookupParameter("Класс защиты по РД 34 А")?.Set(item1.Class);
                                        }

                                        // h1 and h2 carry each mast's height, converted from
                                        // millimetres back to internal feet.
                                        fi.LookupParameter("h1")?.Set(item1.H / 304.8);
                                        fi.LookupParameter("h2")?.Set(item2.H / 304.8);

                                        // The vertical axis through the midpoint makes the
                                        // rotation happen in the XY plane, which turns the zone
                                        // toward the line between the two masts.
                                        Line axis = Line.CreateBound(new XYZ(point.X, point.Y, point.Z), new XYZ(point.X, point.Y, point.Z + 100));

                                        ElementTransformUtils.RotateElement(document, fi.Id, axis, angle_radian);

                                        var fff = new CreatedElementFrom2Elements()
                                        {
                                            Id1 = item1.Id,
                                            Id2 = item2.Id,
                                            ElementId = fi.Id.GetValue(),
                                        };

                                        ElementFrom2Elements.Add(fff);
                                    }

                                    t.Commit();
                                }
                                catch (Exception ex)
                                {
                                    AppMain.LoggerShow(ex.ToString());
                                    // On failure, this pair's partial changes are discarded, and
                                    // the zones committed for earlier pairs stay in place.
                                    if (t.HasStarted()) { t.RollBack(); }
                                }
                            }
                        }
                    }


                }


            }
            catch (Exception ex)
            {
                // An unexpected exception outside the per-pair transactions is logged, and the
                // method still returns normally.
                AppMain.LoggerShow(ex.ToString());
            }

            AppMain.LoggerShow("<- " + GetName());
            return familyInstance;
        }
    }
}
