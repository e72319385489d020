/*
 * Finds the family types for one category and family-name prefix in the active Revit document, and
 * loads the family from a file if none are there yet. It first collects every FamilySymbol whose
 * category id equals parameter.BuiltInCategory and whose family name starts with
 * parameter.FamilyName, sorted by type name. Only when that yields nothing does it load
 * "<FamilyName>.rfa" from AppMain.RevitFamiliesFolderPath and return the types of the loaded
 * family. The result can be empty.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using LightningProtection.Models;
using RevitAsync.ExternalEvents;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace LightningProtection.Handlers
{
    public class handler_18_1_get_family_sumbol : SyncGenericExternalEventHandler<handler_18_parameter, ObservableCollection<FamilySymbol>>
    {
        public override object Clone() => new handler_18_1_get_family_sumbol();
        public override string GetName() => GetType().Name ?? "";
        private UIApplication Uiapp { get; set; }
        public Document Doc { get; set; }

        /// <summary>
        /// Stores the application and document in the properties before querying, so that Doc
        /// refers to the document the result came from.
        /// </summary>
        protected override ObservableCollection<FamilySymbol> Handle(UIApplication uiapp, handler_18_parameter parameter)
        {
            AppMain.LoggerShow("-> " + GetName());
            UIDocument uiDocument = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            Document document = uiDocument.Document;
            Doc = document;
            ObservableCollection<FamilySymbol> familySymbols = new ObservableCollection<FamilySymbol>();
            try
            {
                // The name filter is a prefix match, so a FamilyName of "Mast" also matches types
                // of a family called "Mast 2".
                List<FamilySymbol> list = new FilteredElementCollector(document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .Where(f => f.Category.Id.GetValue() == (int)parameter.BuiltInCategory)
                .Where(s => s.FamilyName.StartsWith(parameter.FamilyName))
                .ToList();
                list = list.OrderBy(x => x.Name).ToList();
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        familySymbols.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here is logged and leaves the collection empty, which sends control
                // into the loading branch below.
                AppMain.LoggerShow(ex.ToString());
            }

            if (familySymbols.Count == 0)
            {
                try
                {
                    // The file path is built from the same FamilyName used for the prefix match,
                    // with ".rfa" added.
                    Family family = JtLibrary.LoadFamily(document, parameter.FamilyName, Path.Combine(AppMain.RevitFamiliesFolderPath, parameter.FamilyName + ".rfa"));

                    if (family != null)
                    {
                        AppMain.ShowInformView("Добавлено " + parameter.FamilyName);

                        ISet<ElementId> elementIds = family.GetFamilySymbolIds();
                        foreach (var item in elementIds)
                        {
                            // Ids that don't resolve to a FamilySymbol are skipped.
                            if (document.GetElement(item) is FamilySymbol symbol) { familySymbols.Add(symbol); }
                        }
                    }
                    else
                    {
                        // A null family is reported to the user as already being in the project,
                        // and the result stays empty.
                        AppMain.ShowInformView(parameter.FamilyName + " есть в проекте");
                    }
                }
                catch (Exception ex)
                {
                    AppMain.LoggerShow(ex.ToString());
                }
            }
            AppMain.LoggerShow("<- " + GetName());
            return familySymbols;
        }
    }
}
