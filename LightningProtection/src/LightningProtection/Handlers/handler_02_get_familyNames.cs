/*
 * Returns the family names of every FamilyInstance in the active document, lowercased and sorted.
 * The input string is not read.
 */
using Autodesk.Revit.DB;

using Autodesk.Revit.UI;

using RevitAsync.ExternalEvents;

using System;

using System.Collections.Generic;

using System.Linq;



namespace LightningProtection.Handlers

{

    public class handler_02_get_familyNames : SyncGenericExternalEventHandler<string, List<string>>

    {

        public override object? Clone()

        {

            return new handler_02_get_familyNames();

        }



        public override string GetName()

        {

            return $"handler_02_get_familyNames-{Id}";

        }



        private UIApplication? Uiapp { get; set; }

        public Document? Doc { get; set; }



        protected override List<string> Handle(UIApplication uiapp, string parameter)

        {

            AppMain.LoggerShow("Старт " + GetName());

            UIDocument uidoc = uiapp.ActiveUIDocument;

            Uiapp = uiapp;

            Document? doc = uidoc.Document;

            Doc = doc;

            // Это папка плагина Revit 

            string pluginAssemblyFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);



            // Using a HashSet means a family placed many times appears once, and names that differ
            // only in case merge into one after ToLower.
            HashSet<string> familyNames = new HashSet<string>();



            IList<Element> elements = new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.FamilyInstance)).ToElements();

            foreach (Element element in elements)

            {

                var familyInstance = element as FamilyInstance;

                if (familyInstance != null)

                {

                    // Symbol is the instance's family type, and its FamilyName is the name of the
                    // family the type belongs to.
                    familyNames.Add(familyInstance.Symbol.FamilyName.ToLower());

                }

            }



            AppMain.LoggerShow("Финиш " + GetName());

            // Sorting uses the default string comparer on the lowercased names.
            List<string> list = familyNames.OrderBy(f => f).ToList();

            return list;

        }



    }

}
