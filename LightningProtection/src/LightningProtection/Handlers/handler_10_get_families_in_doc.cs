/*
 * Builds the list of families offered for selection: those in the Security Devices or Electrical
 * Equipment category that have at least one type whose Type Comments value equals the passed
 * string. Each category is collected separately, and both lists are filtered by the same type
 * check. The matches are then merged, sorted by family name and copied into an
 * ObservableCollection. Errors during the search are logged rather than thrown.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using System.Collections.ObjectModel;
using RevitAsync.ExternalEvents;

namespace LightningProtection.Handlers
{
    /// <summary>
    /// Takes the Type Comments value to match and returns the matching families.
    /// </summary>
    public class handler_10_get_families_in_doc : SyncGenericExternalEventHandler<string, ObservableCollection<Family>>
    {
        public override object Clone()
        {
            return new handler_10_get_families_in_doc();
        }
        public override string GetName()
        {
            return this.GetType().Name ?? "";
        }
        private UIApplication Uiapp { get; set; } = null!;
        public Document Doc { get; set; } = null!;
        /// <summary>
        /// returns collection of model family itemsources
        /// </summary>
        /// <param name="uiapp"></param>
        /// <param name="stringParameter">right now, it is parameter of type of family: Э/М or ОВиВК</param>
        /// <returns></returns>
        protected override ObservableCollection<Family> Handle(UIApplication uiapp, string stringParameter)
        {
            AppMain.LoggerShow("-> " + this.GetName());

            UIDocument uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            Document doc = uidoc.Document;
            Doc = doc;

            ObservableCollection<Family> result = new ObservableCollection<Family>();
            try
            {
                IEnumerable<Family>? fL1 = new List<Family>();
                IEnumerable<Family>? fL2 = new List<Family>();
                try
                {
                    // If building this list throws, the empty catch leaves fL1 as the empty list
                    // it started with, so the other category is still searched.
                    fL1 = (new FilteredElementCollector(doc).OfClass(typeof(Family)))?.Cast<Family>().Where((f) => f.FamilyCategoryId.GetValue() == (int)BuiltInCategory.OST_SecurityDevices).ToList();
                }
                catch
                {

                }
                try
                {
                    // This is the same query for Electrical Equipment. A family has only one
                    // category, so no family can appear in both lists.
                    fL2 = (new FilteredElementCollector(doc).OfClass(typeof(Family)))?.Cast<Family>().Where((f) => f.FamilyCategoryId.GetValue() == (int)BuiltInCategory.OST_ElectricalEquipment).ToList();
                }
                catch
                {

                }
                List<Family>? fL = new List<Family>();
                if (fL1 == null) fL1 = new List<Family>();
                foreach (Family f in fL1)
                {
                    var fsL = f.GetFamilySymbolIds();
                    if (fsL != null)
                    {
                        foreach (ElementId? fsId in fsL)
                        {
                            if (doc.GetElement(fsId) is FamilySymbol fs)
                            {
                                // The comparison is exact and case-sensitive. A type with no Type
                                // Comments yields null rather than false, and null is not true, so
                                // that type does not match.
                                var v = fs.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS)?.AsString()?.Equals(stringParameter);
                                if (v == true)
                                {
                                    fL.Add(f);
                                    // One matching type is enough, so the family is added once and
                                    // its remaining types are skipped. For example, with types
                                    // commented "X" and "Y" and a search for "Y", the family is
                                    // added on the second type.
                                    break;
                                }
                            }
                        }
                    }
                }
                if (fL2 == null) fL2 = new List<Family>();
                foreach (Family f in fL2)
                {
                    var fsL = f.GetFamilySymbolIds();
                    if (fsL != null)
                    {
                        foreach (ElementId? fsId in fsL)
                        {
                            if (doc.GetElement(fsId) is FamilySymbol fs)
                            {
                                var v = fs.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS)?.AsString()?.Equals(stringParameter);
                                if (v == true)
                                {
                                    fL.Add(f);
                                    break;
                                }
                            }
                        }
                    }
                }
                // Sorting after the merge interleaves both categories alphabetically. OrderBy on
                // strings uses the current culture's comparison.
                fL = fL?.OrderBy((x) => x.Name)?.ToList();
                if (fL != null)
                {
                    foreach (Family item in fL)
                    {
                        result.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
            if (result == null) result = new ObservableCollection<Family>();
            AppMain.LoggerShow("<- " + this.GetName());
            // An empty collection means either no family matched or the search failed; the log
            // shows which.
            return result;
        }
    }
}
