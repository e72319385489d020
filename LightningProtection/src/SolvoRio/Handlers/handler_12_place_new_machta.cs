/*
 * Places one instance of the given family type at a point the user picks and returns it, or
 * returns null on any failure. The pick happens before the transaction opens. Inside the
 * transaction, the type is activated if needed and the instance is created on the active view's
 * level. Its offset parameter is then set depending on whether that view has a level, and every
 * exception is logged rather than rethrown.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SolvoRio.Handlers;


public class handler_12_place_new_machta : RevitAsync.ExternalEvents.SyncGenericExternalEventHandler<FamilySymbol, FamilyInstance>
{
    /// <summary>
    ///     Return a new instance with the same base class.
    /// </summary>
    public override object Clone()
    {
        return new handler_12_place_new_machta();
    }
    /// <summary>
    ///     Return a unique string represents the object.
    /// </summary>
    public override string GetName()
    {
        return $"handler_12_place_new_machta-{Id}";
    }

    //===================================================
    //===================================================
    private UIApplication Uiapp { get; set; }
    public Document Doc { get; set; }
    /// <param name="uiapp">UIApplication</param>
    /// <param name="familySymbol">familySymbol</param>
    /// <returns>result of operation</returns>
    protected override FamilyInstance Handle(UIApplication uiapp, FamilySymbol familySymbol)
    {
        AppMain.LoggerShow(GetName());
        UIDocument uIDocument = uiapp.ActiveUIDocument;
        Uiapp = uiapp;
        Document doc = uIDocument.Document;
        Doc = doc;


        FamilyInstance famInstance = null;

        try
        {
            // PickPoint blocks until the user clicks. Cancelling throws, the outer catch logs it,
            // and null is returned with no transaction started.
            XYZ point = uIDocument.Selection.PickPoint();
            Transaction t = new Transaction(doc, TransactName.CreateNewEquipment);
            using (t)
            {
                t.Start();

                try
                {
                    // Revit requires a type to be active before an instance of it can be placed.
                    if(!familySymbol.IsActive) { familySymbol.Activate(); }


                    // The level argument is null when the active view has no associated level.
                    famInstance = doc.Create.NewFamilyInstance(point, familySymbol, doc.ActiveView?.GenLevel, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);

                    if(famInstance != null &&  doc.ActiveView !=null)
                    {
                        if(doc.ActiveView.GenLevel != null) 
                        {
                            // With a view level, the named offset parameter is set to 0; the
                            // null-conditional calls skip this if the family has no such
                            // parameter.
                            famInstance?.LookupParameter("Смещение от уровня")?.Set(0);
                        }
                        else 
                        {
                            // Without a view level, levels are sorted by elevation and the last,
                            // highest one is used. For example, levels at 0, 3.5 and 7 ft give an
                            // offset value of 7. Last throws if the document has no levels, which
                            // rolls the placement back.
                            Level baseLevel = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Levels).WhereElementIsNotElementType().Cast<Level>().OrderBy(l => l.Elevation).ToArray().Last();
                            famInstance?.LookupParameter("Смещение от уровня")?.Set(baseLevel.Elevation);
                        }
                    }

                    



                    t.Commit();
                }
                catch (Exception ex)
                {
                    // Any failure between Start and Commit undoes the partial placement, so
                    // famInstance is cleared and null is returned.
                    t.RollBack();
                    famInstance = null;

                    AppMain.LoggerShow(ex.ToString());
                }
            }
        }
        catch (Exception ex)
        {
            AppMain.LoggerShow(ex.ToString());
        }


        return famInstance;
    }
}
