/*
 * Describes one shared parameter by name, group in the shared parameter file and instance-or-type
 * flag, and binds lists of them into the active Revit document. Both Загрузить overloads point the
 * application at the given shared parameter file and build one category set from the requested
 * built-in categories. For each parameter they look up its definition by group name and name, then
 * insert an instance or type binding in a transaction of its own. They append one report line per
 * outcome and restore the previous file path before returning the report text.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;

namespace LightningProtection.Models
{
    public class ОбщийПараметр
    {
        /// <summary>
        /// Имя параметра
        /// </summary>
        public string Имя { get; set; } = "";

        /// <summary>
        /// Значение GUID
        /// </summary>
        public string ЗначениеGUID { get; set; } = "";

        /// <summary>
        /// Имя группы ФОП 
        /// </summary>
        public string ИмяГруппыФОП { get; set; } = "01 Общие параметры";

        /// <summary>
        /// Номер группы ФОП
        /// </summary>
        public string НомерГруппыФОП { get; set; } = "1";

        /// <summary>
        /// Decides whether Загрузить binds this parameter with an instance binding (true) or a type
        /// binding (false).
        /// </summary>
        public bool КакЭкземпляр { get; set; } = true;

        public ОбщийПараметр()
        {
        }
        public ОбщийПараметр(string name)
        {
            Имя = name;
        }
        public ОбщийПараметр(string name, bool isInstance)
        {
            Имя = name;
            КакЭкземпляр = isInstance;
        }

        /// <summary>
        /// Overload taking a UIApplication. Each parameter gets its own transaction, so a failure
        /// rolls back only that parameter and the loop moves on. A failed parameter yields both an
        /// error line and a "could not add" line, because isBinding stays false after the catch.
        /// </summary>
        public static string Загрузить(List<ОбщийПараметр> общиеПараметры, string путьКФОП, List<BuiltInCategory> builtInCategories, UIApplication uiapp, ForgeTypeId groupTypeId)
        {
            UIDocument acTrans = uiapp.ActiveUIDocument;
            Document doc = acTrans.Document;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            // The current path is saved so it can be put back at the end, since
            // OpenSharedParameterFile below reads whichever path is set at that moment.
            string sharedParamFileOriginal = app.SharedParametersFilename;
            app.SharedParametersFilename = путьКФОП;
            string mess = string.Empty;
            CategorySet categorySet = uiapp.Application.Create.NewCategorySet();
            foreach (BuiltInCategory builtInCategory in builtInCategories)
            {
                Category category = doc.Settings.Categories.get_Item(builtInCategory);
                // Categories the document cannot supply are skipped, so the set may hold fewer
                // categories than were requested.
                if (category != null)
                    categorySet.Insert(category);
            }
            foreach (ОбщийПараметр sharePar in общиеПараметры)
            {
                bool isBinding = false;
                using (Transaction t = new Transaction(doc))
                {
                    t.Start("добавить параметр " + sharePar.Имя);
                    try
                    {
                        // The file is reopened for every parameter, inside that parameter's
                        // transaction.
                        DefinitionFile sharedParamFile = app.OpenSharedParameterFile();
                        DefinitionGroup group = sharedParamFile.Groups.get_Item(sharePar.ИмяГруппыФОП);
                        Definition definition = group.Definitions.get_Item(sharePar.Имя);
                        ExternalDefinition externalDefinition = definition as ExternalDefinition;

                        Binding binding = null;
                        if (sharePar.КакЭкземпляр)
                        {
                            binding = app.Create.NewInstanceBinding(categorySet);
                        }
                        else
                        {
                            binding = app.Create.NewTypeBinding(categorySet);
                        }

                        // A false result from Insert is still committed and later reported as a
                        // line saying the parameter could not be added.
                        isBinding = doc.ParameterBindings.Insert(externalDefinition, binding, groupTypeId);
                        t.Commit();
                    }
                    catch (Exception ex)
                    {
                        // The full exception goes to the logger, while only its message goes into
                        // the returned report.
                        AppMain.LoggerShow(ex.ToString());
                        mess += "Ошибка: " + ex.Message + "\n";
                        t.RollBack();
                    }
                }
                if (isBinding)
                    mess += "Добавлен параметр " + sharePar.Имя + "\n";
                else
                    mess += "Параметр " + sharePar.Имя + " не удалось добавить\n";
            }
            app.SharedParametersFilename = sharedParamFileOriginal;
            return mess;
        }

        /// <summary>
        /// Overload for an external command, with the same steps. Here the try wraps the whole
        /// transaction: an exception skips Commit and the add/failure line, leaving just the error
        /// line, and the using block disposes the unfinished transaction.
        /// </summary>
        public static string Загрузить(List<ОбщийПараметр> общиеПараметры, string путьКФОП, List<BuiltInCategory> builtInCategories, ExternalCommandData commandData, ForgeTypeId groupTypeId)
        {
            UIDocument acTrans = commandData.Application.ActiveUIDocument;
            Document doc = acTrans.Document;
            Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
            string sharedParamFileOriginal = app.SharedParametersFilename;
            app.SharedParametersFilename = путьКФОП;
            string mess = string.Empty;

            string errParam = string.Empty;
            CategorySet categorySet = commandData.Application.Application.Create.NewCategorySet();
            // Same category filtering as the other overload: categories the document cannot supply
            // are left out of the set.
            foreach (BuiltInCategory builtInCategory in builtInCategories)
            {
                Category category = doc.Settings.Categories.get_Item(builtInCategory);
                if (category != null)
                    categorySet.Insert(category);
            }
            foreach (ОбщийПараметр sharePar in общиеПараметры)
            {
                try
                {
                    bool isBoinding = false;
                    errParam = sharePar.Имя;
                    using (Transaction t = new Transaction(doc))
                    {
                        t.Start("Add Shared Parameter");

                        DefinitionFile sharedParamFile = app.OpenSharedParameterFile();
                        DefinitionGroup group = sharedParamFile.Groups.get_Item(sharePar.ИмяГруппыФОП);
                        Definition definition = group.Definitions.get_Item(sharePar.Имя);
                        ExternalDefinition externalDefinition = definition as ExternalDefinition;
                        System.Guid gui = externalDefinition.GUID;

                        // Either binding is inserted with the same group id; only the binding kind
                        // depends on КакЭкземпляр.
                        if (sharePar.КакЭкземпляр)
                        {
                            InstanceBinding binding = app.Create.NewInstanceBinding(categorySet);
                            isBoinding = doc.ParameterBindings.Insert(externalDefinition, binding, groupTypeId);
                        }
                        else
                        {
                            TypeBinding binding = app.Create.NewTypeBinding(categorySet);
                            isBoinding = doc.ParameterBindings.Insert(externalDefinition, binding, groupTypeId);
                        }

                        t.Commit();
                    }

                    // Reached only when the transaction finished without an exception; the line
                    // then depends on the result of Insert.
                    if (isBoinding)
                        mess += "Добавлен параметр " + sharePar.Имя + "\n";
                    else
                        mess += "Параметр " + sharePar.Имя + " не удалось добавить\n";
                }
                catch (Exception ex)
                {
                    AppMain.LoggerShow(ex.ToString());
                    mess += "Ошибка: " + ex.Message + "\n";
                }
            }
            // The original path is restored after every parameter has been processed, whatever the
            // outcome of each.
            app.SharedParametersFilename = sharedParamFileOriginal;
            return mess;
        }
    }
}
