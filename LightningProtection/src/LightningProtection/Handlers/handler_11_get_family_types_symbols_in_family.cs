/*
 * Lists the types of a given family, sorted by name, for families in the Security Devices or
 * Electrical Equipment category. It scans every FamilySymbol in the document and keeps those whose
 * family name equals the passed family's name, so the match is by name, not by element id. A null
 * family, a document without FamilySymbols, or an error during the scan gives an empty collection.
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
    public class handler_11_get_family_types_symbols_in_family : SyncGenericExternalEventHandler<Family, ObservableCollection<FamilySymbol>>
    {
        public override object Clone()
        {
            return new handler_11_get_family_types_symbols_in_family();
        }
        public override string GetName()
        {
            return this.GetType().Name ?? "";
        }
        private UIApplication Uiapp { get; set; } = null!;
        public Document Doc { get; set; } = null!;
        /// <summary>
        /// данный метод возвращает коллекцию, содержащую все типоразмеры семейства
        /// </summary>
        /// <param name="uiapp"></param>
        /// <param name="family"></param>
        /// <returns></returns>
        protected override ObservableCollection<FamilySymbol> Handle(UIApplication uiapp, Family family)
        {
            AppMain.LoggerShow("-> " + this.GetName());

            UIDocument uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            Document doc = uidoc.Document;
            Doc = doc;
            ObservableCollection<FamilySymbol> result = new ObservableCollection<FamilySymbol>();
            // This check comes before any document query, so a null family returns at once; Doc
            // and Uiapp have already been updated by then.
            if (family == null)
            {
                return result;
            }
            try
            {
                List<FamilySymbol>? FamTypeL = new List<FamilySymbol>();
                IList<Element>? eL = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol))
                    ?.ToElements();
                if (eL == null)
                {
                    return new ObservableCollection<FamilySymbol>();
                }
                else if (eL.Count() == 0)
                {
                    return new ObservableCollection<FamilySymbol>();
                }
                else
                {
                    foreach (Element elem in eL)
                    {
                        if (elem is FamilySymbol familySymbol)
                        {
                            // A type in any other category is skipped even when its family name
                            // matches, so a family from another category yields an empty list. If
                            // a symbol's Category is null, this access throws. Because result is
                            // only filled after the loop, the catch then returns an empty
                            // collection.
                            if ((familySymbol.Category.Id.GetValue() == (int)BuiltInCategory.OST_SecurityDevices)
                                ||
                                (familySymbol.Category.Id.GetValue() == (int)BuiltInCategory.OST_ElectricalEquipment))
                            {
                                // This is a case-sensitive comparison of names.
                                if (familySymbol.FamilyName.Equals(family.Name) == true)
                                {
                                    FamTypeL.Add(familySymbol);
                                }
                            }
                        }
                    }
                    // Types are sorted by name before copying, so the collection is in
                    // alphabetical order rather than collector order.
                    FamTypeL = FamTypeL?.OrderBy((x) => x.Name)?.ToList();
                    if (FamTypeL != null)
                    {
                        foreach (FamilySymbol ft in FamTypeL)
                        {
                            result.Add(ft);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
            if (result == null) result = new ObservableCollection<FamilySymbol>();
            AppMain.LoggerShow("<- " + this.GetName());
            return result;
        }
    }
}
