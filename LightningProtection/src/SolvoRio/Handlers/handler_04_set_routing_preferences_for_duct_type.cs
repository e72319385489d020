/*
 * Sets the routing preferences of an existing duct type in the active document from a conductor
 * type description. The handler finds the duct type by exact name and collects every duct-fitting
 * family symbol. In one transaction it sets the preferred junction type, then walks each rule
 * group and its family and type pairs. Each pair that resolves to a loaded fitting becomes the
 * only rule in its group. Nothing changes if the duct type is missing. The result is always an
 * empty string, whether the update succeeded or was logged as a failure.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using RevitAsync.ExternalEvents;
using System;
using System.Collections.Generic;

namespace LightningProtection.Handlers
{
    public class handler_04_set_routing_preferences_for_duct_type : SyncGenericExternalEventHandler<ConductorType, string>
    {
        public override object Clone() =>
            new handler_04_set_routing_preferences_for_duct_type();
        public override string GetName() =>
            $"{nameof(handler_04_set_routing_preferences_for_duct_type)}-{Id}";

        private UIApplication Uiapp { get; set; } = null;
        public Document Doc { get; set; } = null;
        protected override string Handle(UIApplication uiapp, ConductorType ct)
        {
            // Exact, case-sensitive name match; returns the first duct type found, or null.
            DuctType GetDuctType(string typeName, List<DuctType> ductTypes)
            {
                foreach (var item in ductTypes)
                {
                    if (item.Name.Equals(typeName))
                    {
                        return item;
                    }
                }
                return null;
            }
            // Both the type name and the family name must match exactly. Note the argument order:
            // type name first, family name second.
            FamilySymbol GetFamilySymbol(string name, string familyName, List<FamilySymbol> familySymbols)
            {
                foreach (var item in familySymbols)
                {
                    if (item.Name.Equals(name) && item.FamilyName.Equals(familyName))
                    {
                        return item;
                    }
                }
                return null;
            }
            AppMain.LoggerShow(GetName());
            var uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            var doc = uidoc.Document;
            Doc = doc;
            try
            {

                var ducts = new FilteredElementCollector(doc).OfClass(typeof(DuctType)).ToElements();
                List<DuctType> allDuctTypes = new List<DuctType>();
                foreach (var element in ducts)
                {
                    if (element as DuctType is DuctType ductType)
                    {
                        allDuctTypes.Add(ductType);
                    }
                }
                var fs = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).ToElements();
                List<FamilySymbol> allFamilySymbols = new List<FamilySymbol>();
                foreach (var element in fs)
                {
                    if (element as FamilySymbol is FamilySymbol familySymbol)
                    {
                        // Only duct fittings are kept, so a same-named symbol in another category
                        // can never be chosen.
                        if (familySymbol.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_DuctFitting)
                        {
                            allFamilySymbols.Add(familySymbol);
                        }
                    }
                }




                var dt = GetDuctType(ct.Name, allDuctTypes);
                if (dt != null)
                {
                    AppMain.LoggerShow("--> " + dt.Name);
                    try
                    {
                        using (Transaction t = new Transaction(doc, $"установить типы соединений для {dt.Name}"))
                        {
                            t.Start();
                            var rpm = dt.RoutingPreferenceManager;
                            // The numeric value from the conductor type is cast straight to
                            // Revit's enum, so the two enums must share their numbering.
                            rpm.PreferredJunctionType = (PreferredJunctionType)ct.PreferredJunctionType;
                            foreach(var rp in ct.Preferences)
                            {
                                if (rp.FamilyPlusTypes != null)
                                {
                                    foreach (var f in rp.FamilyPlusTypes)
                                    {
                                        // Pairs with a missing family or type name are skipped, as
                                        // are pairs whose symbol is not loaded. This leaves that
                                        // group's existing rules untouched.
                                        if (!string.IsNullOrEmpty(f.FamilyName)
                                            && !string.IsNullOrEmpty(f.TypeName))
                                        {
                                            var fs_ = GetFamilySymbol(f.TypeName, f.FamilyName, allFamilySymbols);
                                            if (fs_ != null)
                                            {
                                                // The rule is created with an empty description.
                                                var preference = new RoutingPreferenceRule(fs_.Id, "");
                                                // Inserting at index 0 puts the new rule first,
                                                // ahead of the group's existing rules.
                                                rpm.AddRule((RoutingPreferenceRuleGroupType)rp.RuleGroupType, preference, 0);
                                                var num = rpm.GetNumberOfRules((RoutingPreferenceRuleGroupType)rp.RuleGroupType);
                                                // Every rule after index 0 is then removed, so the
                                                // group keeps only the new rule. With 3 existing
                                                // rules, the count becomes 4 and indexes 3, 2 and 1
                                                // are removed. Removing from the highest index down
                                                // keeps the remaining indexes valid. If several
                                                // pairs in one group resolve, each replaces the
                                                // previous one, so the last resolved pair wins.
                                                if (num > 1)
                                                {
                                                    for (var n = num - 1; n >= 1; n--)
                                                    {
                                                        rpm.RemoveRule((RoutingPreferenceRuleGroupType)rp.RuleGroupType, n);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            t.Commit();
                        }
                    }catch(Exception ex)
                    {
                        // An exception here leaves the transaction uncommitted and is logged. The
                        // method still returns an empty string.
                        AppMain.LoggerShow(ex.ToString());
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
}
