using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

namespace LightningProtection.Handlers;

/// <summary>
/// Collects the duct types whose manufacturer parameter reads exactly "Veltetec"; the list is never
/// returned or stored, and an empty string is always returned.
/// </summary>
public class handler_07_set_duct_type_names_in_combobox : RevitAsync.ExternalEvents.SyncGenericExternalEventHandler<string, string>
{
    /// <summary>
    ///     Return a new instance with the same base class.
    /// </summary>
    public override object Clone()
    {
        return new handler_07_set_duct_type_names_in_combobox();
    }
    /// <summary>
    ///     Return a unique string represents the object.
    /// </summary>
    public override string GetName()
    {
        return $"handler_07_set_duct_type_names_in_combobox-{Id}";
    }

    //===================================================
    //===================================================
    private UIApplication Uiapp { get; set; }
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

            if(doc == null) { return ""; }

            Element[] ductTypes = new FilteredElementCollector(doc)
                        .OfClass(typeof(DuctType)).ToArray();
            if(ductTypes == null) { return ""; }
            IList<DuctType> parameterized = new List<DuctType>();
            foreach(Element ductType in ductTypes)
            {
                if(ductType is DuctType dt) 
                {
                    // AsValueString returns the displayed text; types without the parameter yield
                    // an empty string and are skipped.
                    string ADSK_manufacturer = (ductType.LookupParameter("ADSK_Завод-изготовитель")?.AsValueString() ?? "");
                    if (ADSK_manufacturer != null && ADSK_manufacturer.Equals("Veltetec"))
                    {
                        parameterized.Add(dt);
                    }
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
