/*
 * Runs inside Revit as an external event handler. It returns its matches ordered by family name,
 * then type name, each wrapped with IsInProject set to false.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using RevitAsync.ExternalEvents;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LightningProtection.Handlers
{
    /// <summary>
    /// Lists duct types in the active document whose manufacturer parameter matches
    /// AppMain.VELTETEC, ignoring case, and wraps each as a list item.
    /// </summary>
    public class handler_05_get_duct_types_in_doc: SyncGenericExternalEventHandler<string, ObservableCollection<DuctTypeListItemViewModel>>
    {
        public override object Clone() =>
            new handler_05_get_duct_types_in_doc();
        public override string GetName() =>
            $"{nameof(handler_05_get_duct_types_in_doc)}-{Id}";

        private UIApplication Uiapp { get; set; } = null;
        public Document Doc { get; set; } = null;
        protected override ObservableCollection<DuctTypeListItemViewModel> Handle(UIApplication uiapp, string stringParameter)
        {
            AppMain.LoggerShow(GetName());
            var uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            var doc = uidoc.Document;
            Doc = doc;

            var mainlist = new ObservableCollection<DuctTypeListItemViewModel>();

            try {
                var collector = new FilteredElementCollector(doc).OfClass(typeof(DuctType)).ToElements();
                List<DuctType> elements = new List<DuctType>();
                foreach (var element in collector)
                {
                    if(element as DuctType is DuctType ductType)
                    {
                        // Both sides of the manufacturer comparison are lowercased, so "VelteTec"
                        // and "VELTETEC" match equally. Types with no string value are skipped.
                        var code = ductType.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER)
                            .AsString()?.ToLower();
                        if(code!=null && code.Equals(AppMain.VELTETEC.ToLower()))
                        {
                            elements.Add(ductType);
                        }
                    }
                }
                // Sorting happens before any list item is created, so the view model order follows
                // family name, then type name.
                elements= elements.OrderBy(x => x.FamilyName).ThenBy(x=>x.Name).ToList();

                if (elements != null){
                    // The result collection is filled only after filtering and sorting finish. An
                    // exception anywhere above therefore returns an empty collection, not a
                    // partial one.
                    foreach (var element in elements)
                    {
                        mainlist.Add(new DuctTypeListItemViewModel { DuctType = element, IsInProject = false});
                    }
                }
            }catch(Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
            return mainlist;
        }


       
    }
}
