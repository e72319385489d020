/*
 * Collects, through a Revit external event, the names of every duct type in the active document
 * whose built-in manufacturer value contains AppMain.VELTETEC, and returns them in descending name
 * order as an observable collection. Handle stores the application and document in the Uiapp and
 * Doc properties, logs each type it inspects, and catches any exception by logging it and
 * returning the collection as filled so far. Clone and GetName give a fresh instance and an
 * identifier that joins the class name to the handler Id.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using RevitAsync;
using RevitAsync.ExternalEvents;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LightningProtection.Handlers
{
    /// <summary>
    /// get_duct_type_names_in_doc
    /// </summary>
    public class handler_07_get_duct_type_names_in_doc : SyncGenericExternalEventHandler<string,ObservableCollection<string>>
    {
        /// <summary>
        /// Returns a new instance with no state copied; Uiapp and Doc are set again on every Handle
        /// call.
        /// </summary>
        public override object Clone()
        {
            return new handler_07_get_duct_type_names_in_doc();
        }

        public override string GetName()
        {
            // Joins the class name and this handler's Id with a hyphen, so an Id that formats as 3
            // gives "handler_07_get_duct_type_names_in_doc-3".
            return $"{nameof(handler_07_get_duct_type_names_in_doc)}-{this.Id}";
        }

        private UIApplication Uiapp { get; set; }
        public Document Doc { get; set; }

        /// <summary>
        /// Параметр parameter - всегда передавать пустую строку "". Нет смысла использовать этот параметр.
        /// </summary>
        /// <param name="uiapp"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        protected override ObservableCollection<string> Handle(UIApplication uiapp, string parameter)
        {
            AppMain.LoggerShow(GetName());
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            Document doc = uidoc.Document;
            Doc = doc;

            // Created before the try so the early returns and the catch path all return a non-null
            // collection, empty when nothing matched.
            ObservableCollection<string> ducts = new ObservableCollection<string>();

            try
            {
                Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
                var actView = uiapp.ActiveUIDocument;

                if (doc == null)
                    return ducts;
                // Unlike the conductor list, this one filters only on the built-in manufacturer
                // field containing AppMain.VELTETEC as a substring; the description is read but
                // not used.
                var ductTypes_ = new FilteredElementCollector(doc).OfClass(typeof(DuctType))?.ToArray();

                if(ductTypes_ == null)
                    return ducts;

                IList<DuctType> ductTypes = new List<DuctType>();
                foreach (var item in ductTypes_)
                {
                    if(item is DuctType dt)
                    {
                        AppMain.LoggerShow($"dt.Name: {dt.Name}");
                        var des = item.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION)?.AsString();
                        // The null-coalescing default means manufactor is never null, so a type
                        // without this parameter gets an empty string instead of causing an
                        // exception in Contains.
                        var manufactor = dt.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER)?.AsString() ?? "";
                        AppMain.LoggerShow($"manufactor: {manufactor}");

                        // Contains is an ordinal, case-sensitive substring test, so a value
                        // differing from AppMain.VELTETEC only in letter case is not matched.
                        if (manufactor != null && manufactor.Contains(AppMain.VELTETEC))
                        {
                            ductTypes.Add(dt);
                            AppMain.LoggerShow("added dt into dtypes");
                        }
                    }
                }
                // Sorting is descending with the default string comparer, so types named "Type A"
                // and "Type B" come out as "Type B", "Type A".
                ductTypes = ductTypes.OrderByDescending(t => t.Name).ToList();

                if (ductTypes.Count > 0)
                {

                    foreach (var item in ductTypes)
                    {
                        ducts.Add(item.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller receives an empty or
                // partial list and cannot tell a failure from a document with no matching types.
                AppMain.LoggerShow(ex.ToString());
            }
            return ducts;
        }
    }
}
