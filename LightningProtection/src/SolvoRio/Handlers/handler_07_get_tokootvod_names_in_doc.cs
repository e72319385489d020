/*
 * Returns, through a Revit external event, the names of the active document's duct types whose
 * shared manufacturer parameter and built-in description equal fixed values, sorted in ascending
 * name order. After listing them, it keeps the conductor type name saved through GlobalParameters
 * valid. An empty saved name, or one naming no listed type, is replaced by the first name in
 * sorted order. A name that does match is saved again unchanged. Exceptions are logged and the
 * names collected so far are returned.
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
    /// get_tokootvod_names_in_doc
    /// </summary>
    public class handler_07_get_tokootvod_names_in_doc : SyncGenericExternalEventHandler<string,ObservableCollection<string>>
    {
        /// <summary>
        /// Returns a new instance with no state copied; Uiapp and Doc are set again on every Handle
        /// call.
        /// </summary>
        public override object Clone()
        {
            return new handler_07_get_tokootvod_names_in_doc();
        }

        public override string GetName()
        {
            return $"{nameof(handler_07_get_tokootvod_names_in_doc)}-{this.Id}";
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

            // Created before the try so every return path, including the catch path, yields a
            // non-null collection.
            ObservableCollection<string> ducts = new ObservableCollection<string>();

            try
            {
                Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
                var actView = uiapp.ActiveUIDocument;

                if (doc == null)
                    return ducts;
                var ductTypes_ = new FilteredElementCollector(doc).OfClass(typeof(DuctType))?.ToArray();

                if(ductTypes_ == null)
                    return ducts;

                IList<DuctType> ductTypes = new List<DuctType>();
                foreach (var item in ductTypes_)
                {
                    if (item is DuctType dt)
                    {
                        // Defaults to an empty string so the exact description comparison below
                        // never runs on null.
                        var des = item.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION)?.AsString() ?? "";
                        // The manufacturer comes from the shared parameter
                        // "ADSK_Завод-изготовитель" and must equal "Veltetec" exactly, case
                        // included; the description must equal "Плоский проводник" exactly.
                        var manufactor = dt.LookupParameter("ADSK_Завод-изготовитель")?.AsValueString() ?? "";
                        if (manufactor != null && manufactor.Equals("Veltetec"))
                        {
                            if (des.Equals("Плоский проводник"))
                            {
                                ductTypes.Add(dt);
                            }
                        }
                    }
                }
                // Ascending order, unlike the descending duct list; the first element here is the
                // one chosen as the fallback saved type.
                ductTypes = ductTypes.OrderBy(t => t.Name).ToList();

                if (ductTypes.Count > 0)
                {
                    foreach (var item in ductTypes)
                    {
                        ducts.Add(item.Name);
                    }
                    #region Установка ранее выбранного типа по умолчанию
                    // Runs only when at least one type matched, so an empty document leaves the
                    // saved name untouched.
                    var typeName = GlobalParameters.GetSavedTokootvodTypeName(doc);
                    if(string.IsNullOrEmpty(typeName))
                    {
                        // The loop with an immediate break just takes the first sorted type; for
                        // types "B" and "A" sorted to "A", "B", the name "A" is saved.
                        foreach (var item in ductTypes)
                        {
                            GlobalParameters.SaveCurrentTokootvodName(doc, item.Name);
                            break;
                        }
                        // The names are already in ducts, so returning here skips only the lookup
                        // of the saved name.
                        return ducts;
                    }
                    DuctType ductType_ = null;
                    // Looks for a listed type whose name equals the saved name exactly, with
                    // letter case included.
                    foreach (var item in ductTypes)
                    {
                        if(item.Name.Equals(typeName))
                        {
                            ductType_ = item;
                            break;
                        }
                    }
                    // No listed type has the saved name, so the first sorted name replaces it, as
                    // in the empty-name case.
                    if(ductType_ is null)
                    {
                        foreach (var item in ductTypes)
                        {
                            GlobalParameters.SaveCurrentTokootvodName(doc, item.Name);
                            break;
                        }
                        return ducts;
                    }
                    // The matched name is written back, so every path through this block ends with
                    // a save.
                    GlobalParameters.SaveCurrentTokootvodName(doc, ductType_.Name);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // If the save step throws, the names already added to ducts are still returned.
                AppMain.LoggerShow(ex.ToString());
            }
            return ducts;
        }
    }
}
