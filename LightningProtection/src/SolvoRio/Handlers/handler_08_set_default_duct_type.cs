/*
 * Makes the duct type whose name was saved earlier through GlobalParameters the document's default
 * duct type. Handle reads the saved name, scans every DuctType for an exact name match and takes
 * the first hit. It sets that type as the default in its own transaction, then writes the name
 * back through GlobalParameters. An empty saved name or no match changes nothing, and an empty
 * string is always returned, so failures show up only in the log.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

namespace SolvoRio.Handlers;

public class handler_08_set_default_duct_type : RevitAsync.ExternalEvents.SyncGenericExternalEventHandler<string, string>
{
    /// <summary>
    ///     Return a new instance with the same base class.
    /// </summary>
    public override object Clone()
    {
        return new handler_08_set_default_duct_type();
    }
    /// <summary>
    ///     Return a unique string represents the object.
    /// </summary>
    public override string GetName()
    {
        return $"handler_08_set_default_duct_type-{Id}";
    }

    //===================================================
    //===================================================
    private UIApplication Uiapp { get; set; }
    /// <summary>
    /// Overwritten with the active document on every Handle call.
    /// </summary>
    public Document Doc { get; set; }
    /// <param name="uiapp">UIApplication</param>
    /// <param name="parameter">parameter</param>
    /// <returns>result of operation</returns>
    protected override string Handle(UIApplication uiapp, string parameter)
    {
        AppMain.LoggerShow(GetName());
        UIDocument uIDocument = uiapp.ActiveUIDocument;
        Uiapp = uiapp;
        Document doc = uIDocument.Document;
        Doc = doc;

        try
        {
            Autodesk.Revit.ApplicationServices.Application creapp = uiapp.Application;



            UIDocument uiDoc = uiapp.ActiveUIDocument;

            // A null or empty name means nothing has been saved yet, and the whole lookup is
            // skipped.
            string current_duct_type_name = GlobalParameters.GetSavedCurrentDuctType_Молниезащита_Name(doc);
            List<DuctType>ductTypesFound = new List<DuctType>();
            if(!string.IsNullOrEmpty(current_duct_type_name))
            {
                var collector = new FilteredElementCollector(doc)
                .OfClass(typeof(DuctType));

                if(collector != null) 
                {
                    foreach(Element ductType in collector)
                    {
                        if(ductType is DuctType dt) 
                        {
                            // String.Equals is ordinal, so "Duct" and "duct" do not match; when
                            // names are duplicated, the collector's first match wins.
                            if(ductType.Name.Equals(current_duct_type_name)) 
                            {
                                ductTypesFound.Add(dt);
                            }
                        }
                    }
                }

                DuctType dT = null;
                if(ductTypesFound.Count > 0)
                {
                    dT = ductTypesFound[0];
                }
                


                if(dT!=null)
                {
                    AppMain.LoggerShow("current dt name: "+ dT.Name);

                    using (Transaction transaction = new Transaction(doc,"set new ducttype"))
                    {
                        transaction.Start();
                        // Commit sits inside the try so that a failure in SetDefaultElementTypeId
                        // rolls the transaction back instead of committing.
                        try {doc.SetDefaultElementTypeId(ElementTypeGroup.DuctType, dT.Id); transaction.Commit(); } 
                        catch(Exception ex) { AppMain.LoggerShow(ex.ToString()); transaction.RollBack();}
                    }

                    // This sits outside the transaction's try, so it runs even when setting the
                    // default failed; it re-saves the same name that was read.
                    GlobalParameters.SaveCurrentDuctType_Молниезащита_Name(doc,dT.Name);
                }

            }


        }
        catch (Exception ex)
        {
            AppMain.LoggerShow(ex.ToString());
        }
        return "";
    }
}
