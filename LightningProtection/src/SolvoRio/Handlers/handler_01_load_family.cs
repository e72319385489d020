/*
 * Loads each family file described in the incoming list into the active Revit document. Returns
 * the family names without the .rfa extension, with duplicates removed. Each item is passed to
 * JtLibrary.LoadFamily with its name and path. A progress message appears after each load that
 * returns a family, and a failure on one item is logged without stopping the rest. The handler
 * keeps the UIApplication and document it last ran against in its properties.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitAsync.ExternalEvents;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace SolvoRio.Handlers
{
    public class handler_01_load_family : SyncGenericExternalEventHandler<List<FamilyPath>, string[]>
    {
        public override object Clone() =>
            new handler_01_load_family();
        public override string GetName() =>
            $"{nameof(handler_01_load_family)}-{Id}";

        private UIApplication Uiapp { get; set; } = null;
        public Document Doc { get; set; } = null;
        protected override string[] Handle(UIApplication uiapp, List<FamilyPath> collection)
        {
            AppMain.LoggerShow(GetName());
            var uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            var doc = uidoc.Document;
            Doc = doc;
            var folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            HashSet<string> res = new HashSet<string>();

            // Starting at 1 makes the percentage count completed items: with 4 files, successful
            // loads report 25, 50, 75 and 100 (integer division).
            int num = 1;
            if (collection != null && collection.Count > 0)
            {
                foreach (var f in collection)
                {
                    try
                    {
                        var fam = JtLibrary.LoadFamily(doc, f.Name, f.Path);
                        if(fam!=null)
                        {
                            AppMain.ShowInformView("Добавлено " + f.Name, 100 * num / collection.Count);
                            // Replace strips every case-sensitive ".rfa" occurrence, so "Rod.RFA"
                            // keeps its extension.
                            res.Add(f.Name.Replace(".rfa",""));
                        }else
                        {
                            // A null result still records the name, so the array holds every item
                            // whose load did not throw.
                            res.Add(f.Name.Replace(".rfa", ""));
                        }
                    }catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                    }
                    // This also runs after a caught exception, so later percentages still match
                    // each item's position in the list.
                    num++;
                }
            }

            return res.ToArray();
        }

        
    }
}
