/*
 * Describes a shared parameter by name, group in a shared parameters file and instance or type
 * binding, and binds lists of such parameters to categories of the active Revit document. Each
 * static method points the application's SharedParametersFilename at the given file and builds a
 * category set from the requested categories present in the document. It then looks up each
 * parameter's definition in its group and inserts an instance or type binding inside a
 * transaction. The previous filename is restored before a text report is returned. Load and
 * Загрузить each take a UIApplication or an ExternalCommandData; ДобавитьКатегорию instead merges
 * one category into a parameter's existing bindings in one transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;

namespace SolvoRio.Models
{
    /// <summary>
    /// Общий параметр
    /// </summary>
    public class ОбщийПараметр
    {
        /// <summary>
        /// Имя
        /// </summary>
        public string Имя { get; set; } = "";
        /// <summary>
        /// Значение 
        /// </summary>
        public string ЗначениеGUID { get; set; } = "";
        /// <summary>
        /// Имя группы Файла ОбщихПараметров
        /// </summary>
        public string ИмяГруппыФОП { get; set; } = "01 Общие параметры";
        /// <summary>
        /// Номер группы Файла ОбщихПараметров
        /// </summary>
        public string НомерГруппыФОП { get; set; } = "1";
        /// <summary>
        /// Как экземпляр
        /// </summary>
        public bool КакЭкземпляр { get; set; } = true;

        /// <summary>
        /// Keeps the defaults: empty name, the "01 Общие параметры" group, and instance binding.
        /// </summary>
        public ОбщийПараметр()
        {
        }
        /// <summary>
        /// Binds as an instance parameter, looked up in the default group.
        /// </summary>
        public ОбщийПараметр(string name)
        {
            Имя = name;
        }
        /// <summary>
        /// Passing false for isInstance makes the load methods create a type binding instead of an
        /// instance binding.
        /// </summary>
        public ОбщийПараметр(string name, bool isInstance)
        {
            Имя = name;
            КакЭкземпляр = isInstance;
        }
        /// <summary>
        /// Загрузить
        /// </summary>
        /// <param name="общиеПараметры"></param>
        /// <param name="путьКФОП"></param>
        /// <param name="builtInCategories"></param>
        /// <param name="uiapp"></param>
        /// <param name="builtInParameterGroup"></param>
        /// <returns></returns>
        public static string Load(List<ОбщийПараметр> общиеПараметры, string путьКФОП, List<BuiltInCategory> builtInCategories, UIApplication uiapp, BuiltInParameterGroup builtInParameterGroup)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
            var app = uiapp.Application;
            // The current shared parameters path is kept so it can be restored before returning,
            // because OpenSharedParameterFile reads whichever file is set.
            string pathAll = app.SharedParametersFilename;
            app.SharedParametersFilename = путьКФОП;

            string msg = string.Empty;
            string _msg = string.Empty;
            // One set is built before the loop and reused for every parameter, so all parameters
            // in the list are bound to the same categories.
            var _catSet = uiapp.Application.Create.NewCategorySet();
            foreach (var builtInCategory in builtInCategories)
            {
                // get_Item can return null for a category absent in this document; such categories
                // are skipped, as in Загрузить.
                var category = doc.Settings.Categories.get_Item(builtInCategory);
                if (category != null)
                {
                    _catSet.Insert(category);
                }
            }
            foreach (var item in общиеПараметры)
            {
                try
                {
                    bool _isAdd = false;
                    string s_ParName = item.Имя;
                    // Each parameter gets its own transaction, so a failure on one parameter does
                    // not undo those committed before it.
                    using (var t = new Transaction(doc))
                    {
                        t.Start("Add Shared Parameter");
                        // A missing group makes get_Item return null and the Definitions access
                        // throw; a missing definition makes the GUID access throw. Both are caught
                        // below for this parameter only.
                        var _definition = app.OpenSharedParameterFile().Groups.get_Item(item.ИмяГруппыФОП).Definitions.get_Item(item.Имя) as ExternalDefinition;
                        var guid = _definition.GUID;

                        if (item.КакЭкземпляр)
                        {
                            InstanceBinding instanceBinding = app.Create.NewInstanceBinding(_catSet);
                            // Insert returns false when the definition is already bound in the
                            // document, which is reported as a parameter that could not be added.
                            _isAdd = doc.ParameterBindings.Insert(_definition as Definition, instanceBinding, builtInParameterGroup);
                        }
                        else
                        {
                            TypeBinding typeBinding = app.Create.NewTypeBinding(_catSet);
                            _isAdd = doc.ParameterBindings.Insert(_definition as Definition, typeBinding, builtInParameterGroup);
                        }
                        t.Commit();
                    }
                    if (_isAdd)
                    {
                        msg += $"- добавлен параметр {item.Имя}\n";
                    }
                    else
                    {
                        msg += $"- параметр {item.Имя} не удалось добавить\n";
                    }
                }
                catch (System.Exception ex)
                {
                    AppMain.LoggerShow(ex.ToString());

                    // Assignment instead of appending: an error replaces the whole report so far,
                    // and later parameters append their lines after it.
                    msg = $"- ошибка: {ex.Message}\n";
                }
            }       
            // Restores the path saved at the start, so the user's shared parameters file setting
            // is unchanged after loading.
            app.SharedParametersFilename = pathAll;
            return msg;
        }
        /// <summary>
        /// Загрузить
        /// </summary>
        /// <param name="общиеПараметры"></param>
        /// <param name="путьКФОП"></param>
        /// <param name="builtInCategories"></param>
        /// <param name="commandData"></param>
        /// <param name="builtInParameterGroup"></param>
        /// <returns></returns>
        public static string Load(List<ОбщийПараметр> общиеПараметры, string путьКФОП, List<BuiltInCategory> builtInCategories, ExternalCommandData commandData, BuiltInParameterGroup builtInParameterGroup)
        {
            // Same steps as the UIApplication overload, with the document and application taken
            // from the command data.
            Document doc = commandData.Application.ActiveUIDocument.Document;
            var app = commandData.Application.Application;
            string pathAll = app.SharedParametersFilename;
            app.SharedParametersFilename = путьКФОП;

            string msg = string.Empty;
            string _msg = string.Empty;
            var _catSet = commandData.Application.Application.Create.NewCategorySet();
            foreach (var builtInCategory in builtInCategories)
            {
                var category = doc.Settings.Categories.get_Item(builtInCategory);
                if (category != null)
                {
                    _catSet.Insert(category);
                }
            }
            foreach (var item in общиеПараметры)
            {
                try
                {
                    bool _isAdd = false;
                    string s_ParName = item.Имя;

                    using (var t = new Transaction(doc))
                    {
                        t.Start("Add Shared Parameter");                    
                        var _definition = app.OpenSharedParameterFile().Groups.get_Item(item.ИмяГруппыФОП).Definitions.get_Item(item.Имя) as ExternalDefinition;
                        var guid = _definition.GUID;

                        if (item.КакЭкземпляр)
                        {
                            InstanceBinding instanceBinding = app.Create.NewInstanceBinding(_catSet);
                            _isAdd = doc.ParameterBindings.Insert(_definition as Definition, instanceBinding, builtInParameterGroup);
                        }
                        else
                        {
                            TypeBinding typeBinding = app.Create.NewTypeBinding(_catSet);
                            _isAdd = doc.ParameterBindings.Insert(_definition as Definition, typeBinding, builtInParameterGroup);
                        }
                        t.Commit();
                    }
                    if (_isAdd)
                    {
                        msg += $"- добавлен параметр {item.Имя}\n";
                    }
                    else
                    {
                        msg += $"- параметр {item.Имя} не удалось добавить\n";
                    }
                }
                catch (System.Exception ex)
                {
                    AppMain.LoggerShow(ex.ToString());

                    // As in the other overload, an error replaces the report built so far.
                    msg = $"- ошибка: {ex.Message}\n";
                }
            }


                    // Restores the shared parameters path that was active before the call.
                    app.SharedParametersFilename = pathAll;
            return msg;
        }


        /// <summary>
        /// Check and does not insert if parameters already inserted
        /// </summary>
        /// <param name="общиеПараметры"></param>
        /// <param name="путьКФОП"></param>
        /// <param name="builtInCategories"></param>
        /// <param name="uiapp"></param>
        /// <param name="builtInParameterGroup"></param>
        /// <returns></returns>
        public static string Загрузить(List<ОбщийПараметр> общиеПараметры, string путьКФОП, List<BuiltInCategory> builtInCategories, UIApplication uiapp, BuiltInParameterGroup builtInParameterGroup)
        {
            // Differs from Load in that each transaction has its own try, and a failing parameter
            // is rolled back explicitly inside it.
            Document doc = uiapp.ActiveUIDocument.Document;
            var app = uiapp.Application;
            string pathAll = app.SharedParametersFilename;
            app.SharedParametersFilename = путьКФОП;

            string msg = string.Empty;
            var _catSet = uiapp.Application.Create.NewCategorySet();
            foreach (var builtInCategory in builtInCategories)
            {
                var category = doc.Settings.Categories.get_Item(builtInCategory);
                if (category != null)
                {
                    _catSet.Insert(category);
                }
            }
            foreach (var item in общиеПараметры)
            {
                bool _isAdd = false;

                #region создаём привязку-связывание экземпляров семейства

                using (var t = new Transaction(doc))
                {
                    // The transaction name includes the parameter name, so each added parameter
                    // appears as its own entry in Revit's undo list.
                    t.Start($"добавить параметр {item.Имя}");
                    try
                    {
                        // Lookup failures such as a missing group throw here and are handled by
                        // the catch of this transaction.
                        var _definition = app.OpenSharedParameterFile().Groups.get_Item(item.ИмяГруппыФОП).Definitions.get_Item(item.Имя) as ExternalDefinition;

                        Binding _binding = null;
                        if (item.КакЭкземпляр)
                        {
                            _binding = app.Create.NewInstanceBinding(_catSet);
                        }
                        else
                        {
                            _binding = app.Create.NewTypeBinding(_catSet);
                        }
                        // The binding is typed as the base Binding so a single Insert call serves
                        // both instance and type bindings.
                        _isAdd = doc.ParameterBindings.Insert(_definition, _binding, builtInParameterGroup); // вариант в однин слой

                        t.Commit();
                    }
                    catch (System.Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                        msg = $"Ошибка: {ex.Message}\n";
                        // After the rollback _isAdd is still false, so a failing parameter X
                        // leaves the error line followed by "Параметр X не удалось добавить".
                        t.RollBack();
                    }
                }
                #endregion

                if (_isAdd)
                {
                    msg += $"Добавлен параметр {item.Имя}\n";
                }
                else
                {
                    msg += $"Параметр {item.Имя} не удалось добавить\n";
                }
            }
            app.SharedParametersFilename = pathAll;
            return msg;
        }
        /// <summary>
        /// Check and does not insert if parameters already inserted
        /// </summary>
        /// <param name="общиеПараметры"></param>
        /// <param name="путьКФОП"></param>
        /// <param name="builtInCategories"></param>
        /// <param name="commandData"></param>
        /// <param name="builtInParameterGroup"></param>
        /// <returns></returns>
        public static string Загрузить(List<ОбщийПараметр> общиеПараметры, string путьКФОП, List<BuiltInCategory> builtInCategories, ExternalCommandData commandData, BuiltInParameterGroup builtInParameterGroup)
        {
            // Despite the shared name, this overload has Load's structure: the try wraps the whole
            // transaction, and there is no explicit rollback.
            Document doc = commandData.Application.ActiveUIDocument.Document;
            var app = commandData.Application.Application;
            string pathAll = app.SharedParametersFilename;
            app.SharedParametersFilename = путьКФОП;

            string msg = string.Empty;
            string _msg = string.Empty;
            var _catSet = commandData.Application.Application.Create.NewCategorySet();
            foreach (var builtInCategory in builtInCategories)
            {
                var category = doc.Settings.Categories.get_Item(builtInCategory);
                if (category != null)
                {
                    _catSet.Insert(category);
                }
            }
            foreach (var item in общиеПараметры)
            {
                try
                {
                    bool _isAdd = false;
                    string s_ParName = item.Имя;

                    using (var t = new Transaction(doc))
                    {
                        t.Start("Add Shared Parameter");
                        var _definition = app.OpenSharedParameterFile().Groups.get_Item(item.ИмяГруппыФОП).Definitions.get_Item(item.Имя) as ExternalDefinition;
                        var guid = _definition.GUID;

                        if (item.КакЭкземпляр)
                        {
                            InstanceBinding instanceBinding = app.Create.NewInstanceBinding(_catSet);
                            _isAdd = doc.ParameterBindings.Insert(_definition as Definition, instanceBinding, builtInParameterGroup);
                        }
                        else
                        {
                            TypeBinding typeBinding = app.Create.NewTypeBinding(_catSet);
                            _isAdd = doc.ParameterBindings.Insert(_definition as Definition, typeBinding, builtInParameterGroup);
                        }
                        t.Commit();
                    }
                    if (_isAdd)
                    {
                        msg += $"Добавлен параметр {item.Имя}\n";
                    }
                    else
                    {
                        msg += $"Параметр {item.Имя} не удалось добавить\n";
                    }
                }
                catch (System.Exception ex)
                {
                    AppMain.LoggerShow(ex.ToString());

                    // An error replaces the report built so far; later parameters still append
                    // their own lines.
                    msg = $"Ошибка: {ex.Message}\n";
                }
            }
            app.SharedParametersFilename = pathAll;
            return msg;
        }
        /// <summary>
        /// Добавить категорию к параметру
        /// </summary>
        /// <param name="общиеПараметры"></param>
        /// <param name="путьКФОП"></param>
        /// <param name="builtInCategory"></param>
        /// <param name="uiapp"></param>
        /// <param name="builtInParameterGroup"></param>
        /// <returns></returns>
        public static string ДобавитьКатегорию(List<ОбщийПараметр> общиеПараметры, string путьКФОП, BuiltInCategory builtInCategory, UIApplication uiapp, BuiltInParameterGroup builtInParameterGroup)
        {
            // Adds builtInCategory to each listed parameter's binding, keeping the categories the
            // parameter is already bound to.
            Document doc = uiapp.ActiveUIDocument.Document;
            var app = uiapp.Application;
            string pathAll = app.SharedParametersFilename;
            app.SharedParametersFilename = путьКФОП;
            string msg = string.Empty;

            // A single set is cleared for each parameter in the list, so every parameter receives
            // only its own categories.
            var _catSet = app.Create.NewCategorySet();

            // If creating the iterator fails, iter stays null, no existing categories are merged,
            // and the error line starts the report.
            DefinitionBindingMapIterator iter = null;
            try
            {
                // The binding map iterator is created once and reset for each parameter, so the
                // existing categories of every parameter are merged.
                iter = doc.ParameterBindings.ForwardIterator();
            }
            catch (System.Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
                msg = $"Ошибка: {ex.Message}\n";
            }

            // All parameters share one transaction, so an exception for any of them rolls back the
            // changes made for every parameter in the list.
            using (var t = new Transaction(doc))
            {
                t.Start("добавить параметры");
                try
                {
                    foreach (var item in общиеПараметры)
                    {
                        _catSet.Clear();
                        // Reset moves the iterator back before the first entry, so every parameter
                        // scans the complete binding map.
                        iter?.Reset();
                        if (iter != null)
                            while (iter.MoveNext())
                            {
                                Definition existDef = iter.Key;
                                ElementBinding ceb_b = (ElementBinding)iter.Current;

                                // Existing bindings are matched by definition name only, with an
                                // exact, case-sensitive comparison.
                                if (item.Имя.Equals(existDef.Name))
                                {
                                    Category cat = doc.Settings.Categories.get_Item(builtInCategory);
                                    // The category is already bound to this parameter, so nothing
                                    // is inserted; the method returns a message that depends on
                                    // whether the binding kind matches.
                                    if (ceb_b != null && ceb_b.Categories != null && cat != null && ceb_b.Categories.Contains(cat))
                                    {
                                        if (item.КакЭкземпляр)
                                        {
                                            // Compares exact runtime types, so an existing type
                                            // binding under an instance request is reported as an
                                            // error and stops the method.
                                            if (ceb_b.GetType() != typeof(InstanceBinding))
                                            {
                                                msg += "Ошибка, в параметре " + item.Имя + " уже присутствует нужная категория, но по типу\n";
                                                app.SharedParametersFilename = pathAll;
                                                return msg;
                                            }
                                        }
                                        else
                                        {
                                            if (ceb_b.GetType() != typeof(TypeBinding))
                                            {
                                                msg += "Ошибка, в параметре " + item.Имя + " уже присутствует нужная категория, но по экземпляру\n";
                                                app.SharedParametersFilename = pathAll;
                                                return msg;
                                            }
                                        }
                                        msg += "В параметре " + item.Имя + " уже присутствует категория " + cat.Name + "\n";
                                        app.SharedParametersFilename = pathAll;
                                        return msg;
                                    }

                                    // Copies the parameter's current categories into the set, so
                                    // the new binding keeps them alongside the added category.
                                    foreach (Category c in ceb_b.Categories)
                                    {
                                        if (c != null)
                                        {
                                            _catSet.Insert(c);
                                        }
                                    }
                                }
                            }

                        bool _isAdd = false;
                        var category = doc.Settings.Categories.get_Item(builtInCategory);
                        if (category != null)
                        {
                            _catSet.Insert(category);

                            // Null-conditional access means a missing file or group leaves the
                            // definition null, so no binding is made and the failure line is
                            // reported.
                            DefinitionGroup _definitionGroup = app.OpenSharedParameterFile()?.Groups.get_Item(item.ИмяГруппыФОП);
                            ExternalDefinition _definition = (ExternalDefinition)_definitionGroup?.Definitions.get_Item(item.Имя);

                            Binding _binding = null;
                            if (_definition is not null)
                            {
                                if (item.КакЭкземпляр)
                                {
                                    _binding = app.Create.NewInstanceBinding(_catSet);
                                }
                                else
                                {
                                    _binding = app.Create.NewTypeBinding(_catSet);
                                }
                                // For a parameter already bound, Insert returns false; ReInsert
                                // then replaces its binding with the merged set. For example, a
                                // parameter bound to walls with doors being added ends up bound to
                                // both walls and doors.
                                _isAdd = doc.ParameterBindings.Insert(_definition, _binding, builtInParameterGroup);
                                if (_isAdd)
                                {
                                    // A newly bound parameter gets two report lines: this one and
                                    // the added-category line that follows.
                                    msg += $"Добавлен параметр {item.Имя}\n";
                                }
                                else
                                {
                                    _isAdd = doc.ParameterBindings.ReInsert(_definition, _binding, builtInParameterGroup);
                                }
                            }
                        }
                        if (_isAdd)
                        {
                            msg += $"Добавлена категория {category.Name} в параметр {item.Имя}\n";
                        }
                        else
                        {
                            msg += $"Добавить категорию {category.Name} в параметр {item.Имя} не удалось\n";
                        }
                    }
                    // Committed only after every parameter is processed, so changes take effect
                    // together.
                    t.Commit();
                }
                catch (System.Exception ex)
                {
                    AppMain.LoggerShow(ex.ToString());
                    msg = $"Ошибка: {ex.Message}\n";
                    t.RollBack();
                }
            }
            // Restores the shared parameters path that was active before the call.
            app.SharedParametersFilename = pathAll;
            return msg;
        }
    }
}
