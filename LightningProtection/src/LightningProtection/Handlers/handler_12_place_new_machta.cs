/*
 * Lets the user pick a point in the active view and places one non-structural instance of the
 * given family symbol there, returning the instance or null. The pick happens before any
 * transaction, so cancelling it throws into the outer catch and nothing is created. Placement and
 * the offset edit share one transaction. Any failure inside it is logged and turns the result into
 * null.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using LightningProtection.Filters;
using RevitAsync;
using RevitAsync.ExternalEvents;
using System.Linq;

namespace LightningProtection.Handlers;

public class handler_12_place_new_machta : SyncGenericExternalEventHandler<FamilySymbol, FamilyInstance>
{
    public override object Clone() => new handler_12_place_new_machta();

    public override string GetName()
        => GetType().Name ?? "";

    private UIApplication Uiapp { get; set; }
    public Document Doc { get; set; }

    protected override FamilyInstance Handle(
        UIApplication uiapp,
        FamilySymbol familySymbol)
    {
        AppMain.LoggerShow("-> " + GetName());

        UIDocument uidoc = uiapp.ActiveUIDocument;
        Uiapp = uiapp;
        Document doc = uidoc.Document;
        Doc = doc;

        FamilyInstance? result = null;

        try
        {
            #region pick point
            XYZ xYZ = uidoc.Selection.PickPoint();
            #endregion

            using Transaction ts1 = new Transaction(doc, TransactName.CreateNewEquipment);
            ts1.Start();
            try
            {
                // NewFamilyInstance needs an active symbol, and activation has to happen inside
                // the open transaction.
                if (!familySymbol.IsActive)
                    familySymbol.Activate();

                // GenLevel is null for views without a generated level, such as 3D views, and the
                // level argument is then passed as null.
                result = doc.Create.NewFamilyInstance(xYZ, familySymbol, doc.ActiveView?.GenLevel, StructuralType.NonStructural);

                if (result != null)
                {
                    if (doc.ActiveView != null)
                    {
                        if (doc.ActiveView.GenLevel == null)
                        {
                            // With no view level, the levels are sorted by ascending elevation so
                            // Last gives the highest one. With levels at 0, 3000 and 6000 mm, the
                            // free-host offset becomes the 6000 mm elevation. With no levels at
                            // all, Last throws, and the inner catch turns that into a null result.
                            var items = new FilteredElementCollector(doc)
                                .OfCategory(BuiltInCategory.OST_Levels)
                                .WhereElementIsNotElementType()
                                .Cast<Level>()
                                .OrderBy(l => l.Elevation)
                            .ToArray();

                            var level = items.Last();

                            result
                                ?.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM)
                                ?.Set(level.Elevation);
                        }
                        else
                        {
                            // On a view with a generated level, the instance sits on that level
                            // with zero offset.
                            result
                                ?.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM)
                                ?.Set(0);
                        }
                    }
                }
                
                ts1.Commit();
            }
            catch (Exception e1)
            {
                if (ts1.HasEnded())
                {
                    ts1.RollBack();
                }
                result = null;
                AppMain.LoggerShow(e1.ToString());
            }
        }
        catch (Exception e)
        {
            AppMain.LoggerShow(e.ToString());
        }

        AppMain.LoggerShow("<- " + GetName());

        return result;
    }
}
