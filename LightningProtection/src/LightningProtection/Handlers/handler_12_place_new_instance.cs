/*
 * Places one instance of a chosen family type at a point the user clicks and sets its offset. The
 * caller passes a handler_12_1_parameter holding the type, the offset and an ONLEVEL choice.
 * Handle waits for the pick, creates the instance in a transaction, and sets
 * INSTANCE_FREE_HOST_OFFSET_PARAM either as given or relative to a level chosen by ONLEVEL. It
 * returns a handler_12_1_result holding the new instance, or null after a failure, plus an "esc"
 * marker when the user cancelled.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using RevitAsync.ExternalEvents;

namespace LightningProtection.Handlers
{
    /// <summary>
    /// Input for handler_12_1_place_new_instance. FamilySymbol must be set, because a null type
    /// makes placement throw and the handler return no instance.
    /// </summary>
    public class handler_12_1_parameter
    {
        public FamilySymbol? FamilySymbol
        {
            get; set;
        }
        /// <summary>
        /// INSTANCE_FREE_HOST_OFFSET_PARAM
        /// </summary>
        public double INSTANCE_FREE_HOST_OFFSET_PARAM { get; set; } = 0.0;
        /// <summary>
        /// ONLEVEL
        /// </summary>
        public ONLEVEL ONLEVEL { get; set; } = ONLEVEL.UNDEF;
    }
    /// <summary>
    /// Output of the placement. handlerResult stays empty unless the pick or the transaction was
    /// cancelled, in which case it holds "esc".
    /// </summary>
    public class handler_12_1_result
    {
        public FamilyInstance? FamilyInstance
        {
            get; set;
        }
        public string handlerResult { get; set; } = string.Empty;
    }
    public class handler_12_1_place_new_instance : SyncGenericExternalEventHandler<handler_12_1_parameter, handler_12_1_result>
    {
        public override object Clone()
        {
            return new handler_12_1_place_new_instance();
        }
        public override string GetName()
        {
            return this.GetType().Name ?? "";
        }
        private UIApplication Uiapp { get; set; } = null!;
        public Document Doc { get; set; } = null!;
        protected override handler_12_1_result Handle(UIApplication uiapp, handler_12_1_parameter parameter)
        {
            AppMain.LoggerShow("-> " + this.GetName());

            UIDocument uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            Document doc = uidoc.Document;
            Doc = doc;
            uidoc.RefreshActiveView();
            handler_12_1_result result = new handler_12_1_result() { FamilyInstance = null, handlerResult = string.Empty };

            try
            {
                // PickPoint blocks until the user clicks in the active view. Pressing Esc throws
                // OperationCanceledException, which the outer catch handles before any transaction
                // starts.
                XYZ lpoint = uidoc.Selection.PickPoint();
                using Transaction t0 = new Transaction(doc, TransactName.CreateNewEquipment);
                t0.Start();
                try
                {
                    // A FamilySymbol has to be active before instances of it can be created.
                    if (parameter.FamilySymbol!.IsActive == false)
                        parameter.FamilySymbol.Activate();
                    // The level argument is the active view's GenLevel, which may be null. In that
                    // case the offset is worked out from the model's levels below.
                    result.FamilyInstance = doc.Create.NewFamilyInstance(lpoint, parameter.FamilySymbol, doc.ActiveView?.GenLevel, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                    // now it sets elevation parameter
                    if (result.FamilyInstance != null)
                    {

                        if (doc.ActiveView != null)
                        {
                            if (doc.ActiveView.GenLevel != null)
                            {
                                // When the view has a level, the offset is written exactly as the
                                // caller passed it.
                                result.FamilyInstance?.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM)?.Set(parameter.INSTANCE_FREE_HOST_OFFSET_PARAM);
                            }
                            else
                            {
                                // trying set onlevel position X1 up or zero position OR not apply
                                var allLevels = new FilteredElementCollector(doc)
                                    .OfCategory(BuiltInCategory.OST_Levels)
                                    .WhereElementIsNotElementType()
                                    .Cast<Level>()
                                    .OrderBy((l) => l.Elevation)
                                    .ToArray();

                                // Levels are sorted by elevation, lowest first. For example,
                                // levels at -3, 0 and 10 ft with an offset of 2 give 12 for MAX
                                // and 2 for ZERO. With no levels at all, the lookup throws and the
                                // generic catch rolls back.
                                if (parameter.ONLEVEL == ONLEVEL.MAX)
                                {
                                    var maxLevel = allLevels.Last();
                                    result.FamilyInstance?.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM)?.Set((maxLevel.Elevation + parameter.INSTANCE_FREE_HOST_OFFSET_PARAM));
                                }
                                else if (parameter.ONLEVEL == ONLEVEL.ZERO)
                                {
                                    Level? zeroLevel = null;
                                    foreach (var item in allLevels)
                                    {
                                        // The small negative tolerance lets a zero level stored
                                        // fractionally below 0 still count. The first hit is the
                                        // lowest level at or above zero.
                                        if (item.Elevation > -0.00001)
                                        {
                                            zeroLevel = item;
                                            break;
                                        }
                                    }
                                    if (zeroLevel != null)
                                    {
                                        result.FamilyInstance?.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM)?.Set(zeroLevel.Elevation + parameter.INSTANCE_FREE_HOST_OFFSET_PARAM);
                                    }
                                    else
                                    {
                                        // When every level lies below zero, the lowest level is
                                        // used; for example, levels at -6 and -3 ft with an offset
                                        // of 2 give -4.
                                        var zeroLevel2 = allLevels.FirstOrDefault();
                                        result.FamilyInstance?.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM)?.Set(zeroLevel2!.Elevation + parameter.INSTANCE_FREE_HOST_OFFSET_PARAM);
                                    }
                                }
                                else
                                {
                                    // Any other ONLEVEL value, including the UNDEF default,
                                    // behaves like MAX.
                                    var maxLevel = allLevels.Last();

                                    result.FamilyInstance?.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM)?.Set((maxLevel.Elevation) + parameter.INSTANCE_FREE_HOST_OFFSET_PARAM);
                                }
                            }
                        }
                    }
                    t0.Commit();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException ex01)
                {
                    // A cancellation inside the transaction is reported the same way as one at the
                    // pick: "esc" is appended and the exception is logged.
                    result.handlerResult += "esc";
                    AppMain.LoggerShow(ex01.ToString() ?? "");
                }
                catch (Exception ex)
                {
                    // Any other failure rolls back the placement and clears FamilyInstance, so
                    // callers can test the instance for null to detect failure.
                    if (t0.HasStarted() == true)
                    {
                        t0.RollBack();
                    }
                    result.FamilyInstance = null;
                    AppMain.LoggerShow(ex.ToString());
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException ex01)
            {
                result.handlerResult += "esc";
                AppMain.LoggerShow(ex01.ToString() ?? "");
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }

            AppMain.LoggerShow("<- " + this.GetName());
            // An empty handlerResult together with a null FamilyInstance means a failure other
            // than cancellation.
            return result;
        }
    }
}
