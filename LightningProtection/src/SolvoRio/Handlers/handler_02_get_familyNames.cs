/*
 * Reads every placed family instance in the active document and returns the distinct family names
 * of their types, lowercased and sorted. Lowercasing before insertion into the HashSet merges
 * names that differ only in case, so "Rod" and "ROD" give one entry "rod". A document with no
 * instances yields an empty list.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitAsync.ExternalEvents;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvoRio.Handlers
{
    public class handler_02_get_familyNames: SyncGenericExternalEventHandler<string, List<string>>
    {
        public override object Clone() =>
            new handler_02_get_familyNames();
        public override string GetName() =>
            $"{nameof(handler_02_get_familyNames)}-{Id}";

        private UIApplication Uiapp { get; set; } = null;
        public Document Doc { get; set; } = null;
        protected override List<string> Handle(UIApplication uiapp, string parameter)
        {
            AppMain.LoggerShow(GetName());
            var uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            var doc = uidoc.Document;
            Doc = doc;
            var folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);



            HashSet<string> familyNames = new HashSet<string>();

            var collector = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).ToElements();
            foreach(var col in collector)
            {
                if(col as FamilyInstance is FamilyInstance fi)
                {
                    familyNames.Add(fi.Symbol.FamilyName.ToLower());
                }
            }

            // Sorting uses the default string comparer on names that are already lowercase, so
            // case plays no part in the order.
            var result = from f in familyNames orderby f select f;

            return result.ToList();
        }

       
    }
}
