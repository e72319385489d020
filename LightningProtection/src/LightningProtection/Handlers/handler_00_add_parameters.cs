/*
 * Makes sure a fixed set of shared parameters exists in the active Revit document, running as an
 * external-event handler. It lists the document's SharedParameterElement entries once, then works
 * through the names group by group. For each name not found, it builds an ОбщийПараметр
 * description and passes the group's list to ОбщийПараметр.Загрузить, together with ФОП.txt from
 * AppMain.FOPFolderPath, a set of built-in categories and GroupTypeId.Text. Any non-empty text
 * returned by that call is added to a running report and shown through AppMain.ShowInformView, and
 * the whole report is logged at the end. The string input is never read and the result is always
 * an empty string.
 */
using Autodesk.Revit.DB;

using Autodesk.Revit.UI;

using LightningProtection.Models;

using RevitAsync.ExternalEvents;

using System;

using System.Collections.Generic;

using System.Linq;



namespace LightningProtection.Handlers

{

    public class handler_00_add_parameters : SyncGenericExternalEventHandler<string, string>

    {

        /// <summary>
        /// Returns a new handler built with the parameterless constructor, so Uiapp and Doc start
        /// unset in the copy.
        /// </summary>
        public override object? Clone()

        {

            return new handler_00_add_parameters();

        }



        /// <summary>
        /// Id comes from the base handler, so the start and finish log lines of different instances
        /// can be told apart.
        /// </summary>
        public override string GetName()

        {

            return $"handler_00_add_parameters-{Id}";

        }



        /// <summary>
        /// Uiapp and Doc are overwritten on every Handle call with the application and active
        /// document of that run; Doc is public, so callers can read which document the last run
        /// worked on.
        /// </summary>
        private UIApplication? Uiapp { get; set; }

        public Document? Doc { get; set; }



        protected override string Handle(UIApplication uiapp, string parameter)

        {

            AppMain.LoggerShow("Старт " + GetName());

            UIDocument uidoc = uiapp.ActiveUIDocument;

            Uiapp = uiapp;

            Document? doc = uidoc.Document;

            Doc = doc;

            // The file is looked up under AppMain.FOPFolderPath, not under a folder next to the
            // plugin assembly, and the same path is handed to every Загрузить call below.
            string fopFilePath = System.IO.Path.Combine(AppMain.FOPFolderPath, "ФОП.txt");

            string str = "Добавить параметры: \n";

            try

            {

                #region добавляем параметры

                // The collector is built once, before any parameter is loaded in this run, and
                // every existence check below filters this same collector.
                IEnumerable<Element>? allParams = new FilteredElementCollector(doc)

                                    .OfClass(typeof(SharedParameterElement));



                List<ОбщийПараметр> parameters;

                Element? existingParameter;

                string s;

                string pName;



                #region томучтослать

                parameters = new List<ОбщийПараметр>();



                s = "";

                existingParameter = null;



                existingParameter = null;

                pName = "Id проводника";

                // A match is the first element whose Name equals pName exactly (ordinal,
                // case-sensitive); null means the parameter is missing and gets queued.
                existingParameter = allParams?.Where(e => e.Name == pName)?.FirstOrDefault();

                if (existingParameter == null)

                {

                    ОбщийПараметр p = new ОбщийПараметр

                    {

                        Имя = pName,

                        ИмяГруппыФОП = "01 Общие параметры",

                        НомерГруппыФОП = "1",

                        КакЭкземпляр = true

                    };

                    parameters.Add(p);

                }



                // Unlike the last two groups, this call runs even when the list is empty, and it
                // binds to security devices and duct fittings.
                s += ОбщийПараметр.Загрузить(parameters, fopFilePath, [BuiltInCategory.OST_SecurityDevices, BuiltInCategory.OST_DuctFitting], uiapp, GroupTypeId.Text);

                if (!string.IsNullOrEmpty(s))

                {

                    str += s;

                    // The second argument is the slot that handler_01_load_family fills with a
                    // percentage (100 * progress / count); this group passes 50 and the later
                    // groups pass 100.
                    AppMain.ShowInformView(s, 50);



                }

                #endregion



                #region ALPR-362

                // A fresh list per group keeps names already queued from being loaded again with
                // the next group's categories.
                parameters = new List<ОбщийПараметр>();



                existingParameter = null;

                pName = "Расчет заземления";

                existingParameter = allParams?.Where(e => e.Name == pName)?.FirstOrDefault();

                if (existingParameter == null)

                {

                    ОбщийПараметр p = new ОбщийПараметр

                    {

                        Имя = pName,

                        ИмяГруппыФОП = "01 Общие параметры",

                        НомерГруппыФОП = "1",

                        КакЭкземпляр = true

                    };

                    parameters.Add(p);

                }



                Element? существующийПараметр;

                existingParameter = null;

                pName = "Id вида";

                existingParameter = allParams?.Where(e => e.Name == pName)?.FirstOrDefault();

                if (existingParameter == null)

                {

                    ОбщийПараметр p = new ОбщийПараметр

                    {

                        Имя = pName,

                        ИмяГруппыФОП = "01 Общие параметры",

                        НомерГруппыФОП = "1",

                        КакЭкземпляр = true

                    };

                    parameters.Add(p);

                }



                существующийПараметр = null;

                pName = "PlaneFrame";

                существующийПараметр = allParams?.Where(e => e.Name == pName)?.FirstOrDefault();

                if (существующийПараметр == null)

                {

                    ОбщийПараметр p = new ОбщийПараметр

                    {

                        Имя = pName,

                        ИмяГруппыФОП = "01 Общие параметры",

                        НомерГруппыФОП = "1",

                        КакЭкземпляр = true

                    };

                    parameters.Add(p);

                }



                // This call can carry up to three names: "Расчет заземления", "Id вида" and
                // "PlaneFrame", all bound to duct curves only.
                s = ОбщийПараметр.Загрузить(parameters, fopFilePath, [BuiltInCategory.OST_DuctCurves], uiapp, GroupTypeId.Text);

                if (!string.IsNullOrEmpty(s))

                {

                    str += s;

                    AppMain.ShowInformView(s, 100);



                }

                #endregion



                #region ALPR-579-позиция

                parameters = new List<ОбщийПараметр>();



                Element? adsk_позиция;

                existingParameter = null;

                pName = "ADSK_Позиция";

                // Equals here compares the same way as the == used in the other groups.
                adsk_позиция = allParams?.Where(e => e.Name.Equals(pName))?.FirstOrDefault();

                if (adsk_позиция == null)

                {

                    // This is the only one of the five parameters created with КакЭкземпляр =
                    // false; all the others use true.
                    ОбщийПараметр p = new ОбщийПараметр

                    {

                        Имя = pName,

                        ИмяГруппыФОП = "01 Общие параметры",

                        НомерГруппыФОП = "1",

                        КакЭкземпляр = false

                    };

                    parameters.Add(p);



                    // In this group and the next, Загрузить is called only when the parameter is
                    // missing, and it binds to duct curves, security devices and duct fittings
                    // together.
                    s = ОбщийПараметр.Загрузить(parameters, fopFilePath, [BuiltInCategory.OST_DuctCurves, BuiltInCategory.OST_SecurityDevices, BuiltInCategory.OST_DuctFitting], uiapp, GroupTypeId.Text);

                    if (!string.IsNullOrEmpty(s))

                    {

                        str += s;

                        AppMain.ShowInformView(s, 100);



                    }

                }

                #endregion



                #region ALPR-579-количество

                parameters = new List<ОбщийПараметр>();



                Element? количество;

                existingParameter = null;

                pName = "ADSK_Количество";

                количество = allParams?.Where(e => e.Name == pName)?.FirstOrDefault();

                if (количество == null)

                {

                    ОбщийПараметр p = new ОбщийПараметр

                    {

                        Имя = pName,

                        ИмяГруппыФОП = "01 Общие параметры",

                        НомерГруппыФОП = "1",

                        КакЭкземпляр = true

                    };

                    parameters.Add(p);



                    s = ОбщийПараметр.Загрузить(parameters, fopFilePath, [BuiltInCategory.OST_DuctCurves, BuiltInCategory.OST_SecurityDevices, BuiltInCategory.OST_DuctFitting], uiapp, GroupTypeId.Text);

                    if (!string.IsNullOrEmpty(s))

                    {

                        str += s;

                        AppMain.ShowInformView(s, 100);



                    }

                }

                #endregion

                #endregion



                // The report starts with its header line, so a line is logged even when nothing
                // had to be added.
                AppMain.LoggerShow(str);

            }

            catch (Exception ex)

            {



                // An exception in any group skips all the groups after it; the error is logged and
                // the method still logs its finish line and returns "".
                AppMain.LoggerShow(ex.ToString());

            }



            AppMain.LoggerShow("Финиш " + GetName());

            return "";

        }



    }

}
