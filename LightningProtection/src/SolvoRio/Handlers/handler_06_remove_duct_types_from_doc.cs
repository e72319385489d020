/*
 * Deletes the given duct types from the active document inside one transaction, then shows how
 * many elements were removed. Handle first keeps only the types whose CanBeDeleted is true, so a
 * type Revit will not delete is skipped instead of failing the whole call. It then deletes the
 * collected set, logs any exception, and always returns an empty string.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

namespace LightningProtection.Handlers;

public class handler_06_remove_duct_types_from_doc : RevitAsync.ExternalEvents.SyncGenericExternalEventHandler<List<DuctType>, string>
{
    /// <summary>
    ///     Return a new instance with the same base class.
    /// </summary>
    public override object Clone()
    {
        return new handler_06_remove_duct_types_from_doc();
    }
    /// <summary>
    ///     Return a unique string represents the object.
    /// </summary>
    public override string GetName()
    {
        return $"handler_06_remove_duct_types_from_doc-{Id}";
    }

    //===================================================
    //===================================================
    private UIApplication Uiapp { get; set; }
    public Document Doc { get; set; }
    /// <param name="uiapp">UIApplication</param>
    /// <param name="collection">collection</param>
    /// <returns>result of operation</returns>
    protected override string Handle(UIApplication uiapp, List<DuctType> collection)
    {
        AppMain.LoggerShow(GetName());
        UIDocument uIDocument = uiapp.ActiveUIDocument;
        Uiapp = uiapp;
        Document doc = uIDocument.Document;
        Doc = doc;

        try
        {
            string result = "0";

            // A null or empty list skips the transaction and the message entirely.
            if(collection!=null&&collection.Count > 0)
            {
                // A set is used so that a type listed twice is deleted only once.
                HashSet<ElementId> idsset = new HashSet<ElementId>();
                foreach(var item in collection)
                {
                    if(item.CanBeDeleted) { idsset.Add(item.Id); }
                }
                using(Transaction t = new Transaction(doc,"remove ducttypes")) 
                {
                    t.Start();
                    // Delete returns the ids of every element it removed, dependents included, so
                    // the count shown can exceed the number of types passed in. If Delete throws,
                    // the text stays "0" and the empty transaction is still committed.
                    try{result = doc.Delete(idsset).Count.ToString();}
                    catch(Exception ex) {AppMain.LoggerShow(ex.ToString());}
                    t.Commit();
                }

                
                AppMain.ShowInformView("Удалено типов воздуховодов: "+  result);
            }



        }
        catch (Exception ex)
        {
            AppMain.LoggerShow(ex.ToString());
        }
        return "";
    }
}
