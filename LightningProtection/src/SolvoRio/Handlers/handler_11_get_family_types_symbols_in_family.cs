/*
 * Lists the types of a given family as an ObservableCollection sorted by name. Handle scans every
 * FamilySymbol in the document and keeps those in either of two fixed categories whose FamilyName
 * equals the family's name. It then sorts them and copies them out. A null family, a document
 * without symbols, or any exception yields an empty collection rather than null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.ObjectModel;
using SolvoRio_UI.Models;

namespace SolvoRio.Handlers;

public class handler_11_get_family_types_symbols_in_family : RevitAsync.ExternalEvents.SyncGenericExternalEventHandler<Family, ObservableCollection<FamilySymbol>>
{
    /// <summary>
    ///     Return a new instance with the same base class.
    /// </summary>
    public override object Clone()
    {
        return new handler_11_get_family_types_symbols_in_family();
    }
    /// <summary>
    ///     Return a unique string represents the object.
    /// </summary>
    public override string GetName()
    {
        return $"handler_11_get_family_types_symbols_in_family-{Id}";
    }

    //===================================================
    //===================================================
    private UIApplication Uiapp { get; set; }
    public Document Doc { get; set; }
    /// <param name="uiapp">UIApplication</param>
    /// <param name="family">family</param>
    /// <returns>result of operation</returns>
    protected override ObservableCollection<FamilySymbol> Handle(UIApplication uiapp, Family family)
    {
        AppMain.LoggerShow(GetName());
        UIDocument uIDocument = uiapp.ActiveUIDocument;
        Uiapp = uiapp;
        Document doc = uIDocument.Document;
        Doc = doc;

        ObservableCollection<FamilySymbol> fsResult = new ObservableCollection<FamilySymbol>();
        if(family==null)return fsResult;
        try
        {
            List<FamilySymbol> fss_in_doc = new List<FamilySymbol> ();
            var collector = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol))?.ToElements();
            if(collector == null) return new ObservableCollection<FamilySymbol>();
            // Returns a fresh empty collection rather than fsResult; both are empty at this point.
            if(collector.Count()==0) return new ObservableCollection<FamilySymbol>();

            foreach(var element in collector) 
            {
                if(element is FamilySymbol f)
                {
                    // Only the two category ids also used in the family search are accepted. A
                    // symbol without a category throws here; the exception is logged and the empty
                    // result is returned.
                    if(f.Category.Id.IntegerValue == -2008079 || f.Category.Id.IntegerValue == -2001040) 
                    {
                        // Types are matched to the family by name, using an ordinal case-sensitive
                        // comparison, not by family id.
                        if(f.FamilyName.Equals(family.Name))
                        {
                            fss_in_doc.Add(f);
                        }
                    }





                }
            }

            fss_in_doc = fss_in_doc?.OrderBy(x=>x.Name).ToList();


            // fsResult is filled only after the scan completes, so an exception mid-scan returns
            // an empty collection instead of a partial one.
            if(fss_in_doc!=null) { foreach(var fs in fss_in_doc ) { fsResult.Add(fs); }  }

        }
        catch(Exception ex) 
        {
            AppMain.LoggerShow(ex.ToString());
        }

        if (fsResult == null) { fsResult = new ObservableCollection<FamilySymbol>(); }
        return fsResult;
    }
}
