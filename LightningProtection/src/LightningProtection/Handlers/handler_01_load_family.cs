/*
 * Loads families into the active document from a list of FamilyPath name/path pairs and returns
 * the names it processed. Each pair goes to JtLibrary.LoadFamily, and the item's name without
 * ".rfa" is added to a set whether or not a Family comes back. A progress message is shown only
 * for items that returned a Family.
 */
using Autodesk.Revit.DB;

using Autodesk.Revit.UI;

using RevitAsync.ExternalEvents;

using System;

using System.Collections.Generic;

using System.Linq;



namespace LightningProtection.Handlers

{

    public class handler_01_load_family : SyncGenericExternalEventHandler<List<FamilyPath>, string[]>

    {

        public override object? Clone()

        {

            return new handler_01_load_family();

        }



        /// <summary>
        /// Unlike the other handlers, the name holds only the type name, without Id.
        /// </summary>
        public override string GetName() => this.GetType().Name ?? "";



        private UIApplication? Uiapp { get; set; }

        public Document? Doc { get; set; }



        protected override string[] Handle(UIApplication uiapp, List<FamilyPath>? collection)

        {

            AppMain.LoggerShow("-> " + GetName());

            UIDocument uidoc = uiapp.ActiveUIDocument;

            Uiapp = uiapp;

            Document? doc = uidoc.Document;

            Doc = doc;



            string pluginFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);



            HashSet<string> result = new HashSet<string>();

            int progress = 1;

            if (collection != null && collection.Count > 0)

            {

                foreach (var item in collection)

                {

                    // Загружаем в проект выбранные семейства из папки.

                    try

                    {

                        // An item that throws is logged and skipped, so its name is left out of
                        // the result.
                        Autodesk.Revit.DB.Family? family = JtLibrary.LoadFamily(doc, item.Name, item.Path);

                        if (family != null)

                        {

                            // Progress is integer arithmetic over the list size; with 3 items the
                            // values are 33, 66 and 100.
                            AppMain.ShowInformView("Добавлено " + item.Name, 100 * progress / collection.Count);

                            result.Add(item.Name.Replace(".rfa", ""));

                        }

                        else

                        {

                            result.Add(item.Name.Replace(".rfa", ""));

                        }

                    }

                    catch (Exception ex)

                    {

                        AppMain.LoggerShow(ex.ToString());

                    }

                    // Progress advances for failed items too, so later percentages stay aligned
                    // with list position.
                    progress++;

                }

            }

            AppMain.LoggerShow("<- " + GetName());



            // A null or empty input gives an empty array.
            return result.ToArray();

        }



    }

}
