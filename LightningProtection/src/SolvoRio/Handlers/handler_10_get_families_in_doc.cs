/*
 * Returns, sorted by name, the families from two fixed categories that have at least one type
 * whose Type Comments equal the given string. Handle queries each category separately, and a
 * failed query is swallowed so that category contributes nothing. It then walks each family's
 * types and adds the family on the first matching type. Exceptions are logged, so the caller
 * always gets a collection, possibly empty, and never null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.ObjectModel;

namespace SolvoRio.Handlers;

public class handler_10_get_families_in_doc : RevitAsync.ExternalEvents.SyncGenericExternalEventHandler<string, ObservableCollection<Family>>
{
    /// <summary>
    ///     Return a new instance with the same base class.
    /// </summary>
    public override object Clone()
    {
        return new handler_10_get_families_in_doc();
    }
    /// <summary>
    ///     Return a unique string represents the object.
    /// </summary>
    public override string GetName()
    {
        return $"handler_10_get_families_in_doc-{Id}";
    }

    //===================================================
    //===================================================
    private UIApplication Uiapp { get; set; }
    public Document Doc { get; set; }
    /// <param name="uiapp">UIApplication</param>
    /// <param name="stringParameter">stringParameter</param>
    /// <returns>result of operation</returns>
    protected override ObservableCollection<Family> Handle(UIApplication uiapp, string stringParameter)
    {
        AppMain.LoggerShow(GetName());
        UIDocument uIDocument = uiapp.ActiveUIDocument;
        Uiapp = uiapp;
        Document doc = uIDocument.Document;
        Doc = doc;

        ObservableCollection<Family>famResult = new ObservableCollection<Family>();
        try
        {
            IEnumerable<Family>what_to_find_cat = new List<Family>();
            IEnumerable<Family> where_to_find_cat = new List<Family>();

            try
            {
                // FamilyCategoryId is compared by its integer value; a family has a single
                // category, so no family can appear in both lists.
                what_to_find_cat = new FilteredElementCollector(doc).OfClass(typeof(Family))
                .Cast<Family>().Where(f => f.FamilyCategoryId.IntegerValue == -2008079)
                .ToList();
            }
            catch { }

            try
            {
                where_to_find_cat = new FilteredElementCollector(doc).OfClass(typeof(Family))
                .Cast<Family>().Where(f => f.FamilyCategoryId.IntegerValue == -2001040)
                .ToList();
            }
            catch { }

            List<Family> result = new List<Family>();

            if(what_to_find_cat == null) { what_to_find_cat = new List<Family>(); }
            foreach(Family f in what_to_find_cat)
            {
                ISet<ElementId> ids = f.GetFamilySymbolIds();
                if(ids != null) 
                {
                    foreach(var id in ids)
                    {
                        // The comparison is ordinal and case-sensitive. A null stringParameter or
                        // a type with no comment never matches, because the chain yields null and
                        // "== true" is false.
                        if (doc.GetElement(id) is FamilySymbol f_s 
                        && f_s.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS)?.AsString()?.Equals(stringParameter) == true)
                        {
                            result.Add(f);
                            // Stopping at the first matching type adds the family once. For
                            // example, a family whose types have comments null and "X", searched
                            // with "X", is added when its second type is reached.
                            break;
                        }
                    }
                }
            }



            if(where_to_find_cat == null) { where_to_find_cat = new List<Family>(); }
            // This is the same test for the second category, whose matches are appended after the
            // first category's before sorting.
            foreach(Family f in where_to_find_cat)
            {
                ISet<ElementId> ids = f.GetFamilySymbolIds();
                if(ids != null) 
                {
                    foreach(var id in ids)
                    {
                        if (doc.GetElement(id) is FamilySymbol f_s 
                        && f_s.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS)?.AsString()?.Equals(stringParameter) == true)
                        {
                            result.Add(f);
                            break;
                        }
                    }
                }
            }

            // Sorting uses the default string comparer and merges both categories into one
            // alphabetical list.
            result = result?.OrderBy(x=>x.Name).ToList();

            


            // famResult is filled only here, so an exception earlier returns an empty collection
            // rather than a partial one.
            if(result!=null) { foreach(var f in result) { famResult.Add(f); } }
        }
        catch(Exception ex) { AppMain.LoggerShow(ex.ToString()); }
        if(famResult == null) { famResult = new ObservableCollection<Family>(); }
        return famResult;
    }
}
