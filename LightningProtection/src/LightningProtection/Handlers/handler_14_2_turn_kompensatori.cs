/*
 * Rotates user-picked duct-fitting family instances in place about their own run axis by the angle
 * carried in a handler_14_parameter. Handle runs as a synchronous external event. It picks one
 * element or many, depending on ByOne, and keeps those that are family instances. Then, in a
 * single transaction, it rotates each one that has a point location and exactly two connectors
 * facing opposite ways. The axis runs through the instance's location point along the first
 * connector's Z direction, so a straight two-ended fitting spins about its own line. An exception
 * inside the transaction rolls all of it back and is only logged.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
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
    public class handler_14_2_turn_kompensatori :
        SyncGenericExternalEventHandler<handler_14_parameter, string>
    {
        /// <summary>
        /// Returns a fresh handler, so Uiapp and Doc from earlier runs are not carried into the
        /// clone.
        /// </summary>
        public override object Clone() => new handler_14_2_turn_kompensatori();
        public override string GetName() => this.GetType().Name ?? "";
        /// <summary>
        /// Uiapp and Doc are overwritten at the start of every Handle call and hold the last
        /// application and document handled; nothing else in this class reads them.
        /// </summary>
        private UIApplication? Uiapp { get; set; }
        public Document Doc { get; set; }

        protected override string Handle(UIApplication uiapp, handler_14_parameter parameter)
        {
            AppMain.LoggerShow("-> " + GetName());

            UIDocument uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            Document doc = uidoc.Document;
            Doc = doc;

            double angleRadians = parameter.AngleRadians;

            Selection sel = uidoc.Selection;
            // Without a selection object the handler returns before any pick or model change.
            if (sel == null) return "";
            // The filter is built from the duct-fitting category and passed to the pick calls, so
            // every element the user can pick goes through it.
            ElementOfBICFilter Compensator = new ElementOfBICFilter(new List<BuiltInCategory> { BuiltInCategory.OST_DuctFitting });
            {
                IList<Reference> pickElement;
                // Multi-pick when ByOne is false. With ByOne, the single reference is wrapped in a
                // one-item list so both paths feed the same loop below.
                if (!parameter.ByOne)
                {
                    // Pressing Esc makes Revit throw from the pick call; that, or any other pick
                    // error, ends the handler with a null result and no change to the model.
                    try
                    {
                        pickElement = sel.PickObjects(ObjectType.Element, Compensator, "Указать компенсаторы ");
                    }
                    catch
                    {
                        return null;
                    }
                }
                else
                {
                    Reference el = null;
                    try
                    {
                        el = sel.PickObject(ObjectType.Element, Compensator, "Указать компенсатор ");
                        pickElement = new List<Reference>();
                        pickElement.Add(el);
                    }
                    catch { return null; }
                }

                List<FamilyInstance>? compensators = new List<FamilyInstance>();
                if (pickElement != null)
                {
                    foreach (var item in pickElement)
                    {
                        Element elem = doc.GetElement(item.ElementId);
                        // References whose element is not a FamilyInstance are dropped without
                        // notice.
                        if (elem is FamilyInstance comp)
                        {
                            compensators.Add(comp);
                        }
                    }
                }
                else
                {
                    return "";
                }

                if (compensators == null) return "";
                // When nothing usable was picked, the method returns before a transaction is
                // opened.
                if (compensators.Count == 0) return "";

                try
                {
                    // One transaction covers every picked fitting, so the rotations commit
                    // together or are all undone together.
                    using (Transaction t = new Transaction(doc, TransactName.KompensatoriPovorot))
                    {
                        t.Start();
                        try
                        {
                            foreach (var comp in compensators)
                            {
                                LocationPoint? locP = comp.Location as LocationPoint;
                                if (locP != null)
                                {
                                    MEPModel mEPModel = comp.MEPModel;
                                    if (mEPModel != null)
                                    {
                                        ConnectorManager connectorManager = mEPModel.ConnectorManager;
                                        if (connectorManager != null)
                                        {
                                            ConnectorSet connectorSet = connectorManager.Connectors;
                                            List<Connector> connectors = new List<Connector>();
                                            if (connectorSet != null)
                                            {
                                                foreach (Connector connector in connectorSet)
                                                {
                                                    connectors.Add(connector);
                                                }
                                            }
                                            // Fittings with any other connector count, such as
                                            // tees with three, are skipped unchanged.
                                            if (connectors.Count == 2)
                                            {
                                                Connector[] conn = connectors.ToArray();
                                                // Only straight inline fittings pass this check. For
                                                // example, BasisZ (1,0,0) against (-1,0,0) passes,
                                                // while an elbow with (1,0,0) and (0,1,0) is
                                                // skipped.
                                                if (conn[0].CoordinateSystem.BasisZ.IsAlmostEqualTo(-conn[1].CoordinateSystem.BasisZ))
                                                {
                                                    // The axis sign follows conn[0], which comes from
                                                    // the ConnectorSet enumeration order; that order
                                                    // decides which of the two opposite directions sets
                                                    // the turning sense for angleRadians.
                                                    Line? axis = Line.CreateUnbound(locP.Point, conn[0].CoordinateSystem.BasisZ);
                                                    ElementTransformUtils.RotateElement(doc, comp.Id, axis, angleRadians);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            t.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Rolling back undoes rotations already applied to earlier fittings in
                            // the loop.
                            if (t.HasStarted())
                            {
                                t.RollBack();
                            }
                            AppMain.LoggerShow(ex.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches errors raised while creating or disposing the transaction itself,
                    // outside the inner handler.
                    AppMain.LoggerShow(ex.ToString());
                }
            }
            AppMain.LoggerShow("<- " + GetName());

            return "";
        }
    }
}
