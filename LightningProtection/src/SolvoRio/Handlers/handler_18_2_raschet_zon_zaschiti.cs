/*
 * Lets the user pick masts and lightning rods in the active Revit document and places one
 * protection-zone family instance between each pair of them. Handle first collects the picked
 * family instances. For the SO or RD method it then reads each one's point, protection class and
 * height in millimetres. It walks all unordered pairs, creating, sizing and rotating a zone in its
 * own transaction, and keeps a list of handled pairs so each pair gets one zone. Exceptions in the
 * main body are logged through AppMain.LoggerShow rather than rethrown.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using SolvoRio.Filters;
using SolvoRio.Models;
using RevitAsync.ExternalEvents;
using System;
using System.Collections.Generic;


namespace SolvoRio.Handlers;

public class handler_18_2_raschet_zon_zaschiti : SyncGenericExternalEventHandler<handler_18_parameter, FamilyInstance>
{
    /// <summary>
    /// Returns a fresh handler; the Uiapp and Doc of this instance are not carried over.
    /// </summary>
    public override object Clone()
    {
        return new handler_18_2_raschet_zon_zaschiti();
    }
    /// <summary>
    /// The log name joins the type name with this handler's Id.
    /// </summary>
    public override string GetName() => $"{nameof(handler_18_2_raschet_zon_zaschiti)}-{this.Id}";
    private UIApplication Uiapp { get; set; }
    public Document Doc { get; set; }

    protected override FamilyInstance Handle(UIApplication uiapp, handler_18_parameter parameter)
    {
        AppMain.LoggerShow(GetName());
        UIDocument uidoc = uiapp.ActiveUIDocument;
        // Uiapp and Doc are overwritten on every Handle call, so they hold the values from the
        // latest run.
        Uiapp = uiapp;
        Document doc = uidoc.Document;
        Doc = doc;
        FamilyInstance result = null;

        try
        {
            Selection selection = uidoc.Selection;
            if (selection == null)
            {
                return result;
            }

            // Without a symbol no zone could be placed, so the run stops before the user is asked
            // to pick anything.
            if (parameter.FamilySymbol == null)
            {
                AppMain.LoggerShow($"parameter.FamilySymbol is null");
                return result;
            }

            ElementOfBICFilter selFilter = new(new List<BuiltInCategory> { BuiltInCategory.OST_GenericModel });
            IList<Reference> selectedElements = null;
            try
            {
                // Revit throws when the user cancels the pick, and the catch turns that into a
                // silent null return.
                selectedElements = selection.PickObjects(ObjectType.Element, selFilter, "Указать мачты и громоотводы");
            }
            catch
            {
                return null;
            }

            List<PickedElement> pickedElements = new();

            if (selectedElements != null)
            {
                foreach (Reference reference in selectedElements)
                {
                    Element element = doc.GetElement(reference.ElementId);

                    // Only family instances are kept, and their integer element id is what later
                    // identifies a pair.
                    if (element is FamilyInstance f)
                    {
                         PickedElement el = new()
                        {
                            Id = element.Id.IntegerValue,
                            Element = element,
                        };
                        pickedElements.Add(el);
                    }
                   
                }
            }
            else
            {
                return result;
            }


            // With any other method the picked elements are collected but no zone is created.
            if (parameter.Method == RMethod.SO || parameter.Method == RMethod.RD)
            {
                foreach (PickedElement el in pickedElements)
                {

                    // An instance whose location is not a point makes the cast yield null and
                    // .Point throw. The outer catch logs this and ends the run before any zone is
                    // made.
                    if (el.Element is FamilyInstance element)
                    {


                        // 2 X и Y
                        el.Point = (element.Location as LocationPoint).Point;

                        //3 определить класс защиты по СО 153 в элементе. 
                        if (parameter.Method == RMethod.SO)
                        {
                            // A missing class parameter gives class 0.
                            el.Class = element.LookupParameter("Класс защиты по СО 153")?.AsInteger() ?? 0;
                        }
                        else if (parameter.Method == RMethod.RD)
                        {
                            el.Class = element.LookupParameter("Класс защиты по РД 34 А")?.AsInteger() ?? 0;
                        }

                        // The type height is read in feet and converted to millimetres, so 16.4042
                        // ft becomes 5000 mm. If the parameter is missing, the null propagates
                        // past the multiplication and 5000 mm is used.
                        el.H = element.Symbol.LookupParameter("ADSK_Размер_Высота")?.AsDouble() * 304.8 ?? 5000;

                    }
                }


                // Records each pair that already has a zone. For 3 picked elements the nested
                // loops visit 6 ordered pairs but create at most 3 zones.
                List<CreatedElementFrom2Elements> createdElements = new();
                foreach (PickedElement eli in pickedElements)
                {
                    foreach (PickedElement elij in pickedElements)
                    {
                        if (eli != elij)
                        {
                            bool isAllredyCreateElement = false;

                            // A pair counts as done in either order, so (A,B) blocks a later
                            // (B,A).
                            foreach (CreatedElementFrom2Elements createdEl in createdElements)
                            {
                                if (createdEl.Id1 == eli.Id && createdEl.Id2 == elij.Id)
                                {
                                    isAllredyCreateElement = true;
                                    break;
                                }
                                else if (createdEl.Id1 == elij.Id && createdEl.Id2 == eli.Id)
                                {
                                    isAllredyCreateElement = true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }

                            }

                            if (isAllredyCreateElement == false)
                            {
                                // Each zone gets its own transaction, so a failure rolls back only
                                // that zone.
                                using (Transaction tx = new(doc, TransactName.CreateZonaZaschiti))
                                {
                                    tx.Start();
                                    try
                                    {


                                        // If two picked points coincide, Revit rejects the
                                        // too-short line and throws. The catch below logs the
                                        // error and rolls the transaction back.
                                        Line line = Line.CreateBound(eli.Point, elij.Point);

                                        // Normalized parameter 0.5 is the midpoint, with Z
                                        // averaged between the two elements.
                                        XYZ middle_point = line.Evaluate(0.5, true);

                                        Double angle_radian = line.GetXYRotationAngle();
                                        AppMain.LoggerShow($"angle_radian: {angle_radian.RadiansToDegrees().ToString()}");

                                        double angle = angle_radian.RadiansToDegrees();

                                        // Horizontal distance only, in feet times 304.8. Points 10
                                        // ft apart in X and 0 in Y give 3048 mm, whatever their
                                        // heights.
                                        double length_zaschiti = Math.Sqrt(((elij.Point[1] - eli.Point[1]) * (elij.Point[1] - eli.Point[1])) + ((elij.Point[0] - eli.Point[0]) * (elij.Point[0] - eli.Point[0]))) * 304.8;
                                   
                                        if (!parameter.FamilySymbol.IsActive)
                                        {
                                            // A family symbol must be active before an instance of
                                            // it can be placed.
                                            parameter.FamilySymbol.Activate();
                                        }

                                        // The level is null when there is no active view or the
                                        // view has no generating level.
                                        FamilyInstance zaschitnay_zona = doc.Create.NewFamilyInstance(middle_point, parameter.FamilySymbol, doc.ActiveView?.GenLevel, StructuralType.NonStructural);
                                        if (doc.ActiveView != null && doc.ActiveView.GenLevel != null)
                                        {
                                            zaschitnay_zona?.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM)?.Set(0);
                                        }
                                        // зона
                                        if (zaschitnay_zona != null)
                                        {
                                            // Dividing by 304.8 turns the millimetre length back
                                            // into feet, so the 3048 mm example is stored as 10.
                                            zaschitnay_zona.LookupParameter("L")?.Set(length_zaschiti/304.8);
                                            //зона класс защиты 
                                            if (parameter.Method == RMethod.SO)
                                            {
                                                // The zone takes its class from the first element of
                                                // the pair only.
                                                zaschitnay_zona.LookupParameter("Класс защиты")?.Set(eli.Class);
                                            }
                                            else if (parameter.Method == RMethod.RD)
                                            {
                                                zaschitnay_zona.LookupParameter("Класс защиты по РД 34 А")?.Set(eli.Class);
                                            }
                                            //зона h1 и h2
                                            zaschitnay_zona.LookupParameter("h1")?.Set(eli.H/304.8); 
                                            zaschitnay_zona.LookupParameter("h2")?.Set(elij.H / 304.8);

                                            // A vertical axis, 100 ft long, through the midpoint,
                                            // so the rotation stays in the XY plane.
                                            Line axis = Line.CreateBound(new XYZ(middle_point.X, middle_point.Y, middle_point.Z), new XYZ(middle_point.X, middle_point.Y, middle_point.Z + 100));
                                            ElementTransformUtils.RotateElement(doc, zaschitnay_zona.Id, axis, angle_radian /*угол считается от оси Х*/);

                                            CreatedElementFrom2Elements createdElement = new ()
                                            {
                                                Id1 = eli.Id, Id2 = elij.Id, ElementId = zaschitnay_zona.Id.IntegerValue
                                            };

                                            // A pair is recorded only once its zone exists. A pair
                                            // whose transaction failed stays unrecorded and is
                                            // tried again when the loops reach it in reverse
                                            // order.
                                            createdElements.Add(createdElement);
                                        }


                                        
                                        tx.Commit();
                                    }
                                    catch (Exception e)
                                    {
                                        // The rollback undoes the partially built zone so the
                                        // document is left without it.
                                        AppMain.LoggerShow(e.ToString());
                                        tx.RollBack();

                                    }

                                }
                            }
                        }
                    }

               }
            }
        }
        catch (Exception e)
        {
            // Catches errors outside the per-pair transactions, such as a bad location, and ends
            // the run after logging.
            AppMain.LoggerShow(e.ToString());
        }
        return result;
    }

}
