/*
 * Removes a fixed list of parameter names from the active document in two passes. The first pass
 * copies every definition out of doc.ParameterBindings and removes the binding of each definition
 * whose name is on the list. The second pass looks up SharedParameterElement entries by the same
 * names and deletes the first match of each with doc.Delete. Each removal or deletion runs in its
 * own transaction, and every one of these transactions shares a single
 * MessageDescriptionGatheringPreprocessor. A running text records each attempt and is logged at
 * the end; the input string is not read and the result is always empty.
 */
using Autodesk.Revit.DB;

using Autodesk.Revit.UI;

using RevitAsync.ExternalEvents;

using System;

using System.Collections.Generic;

using System.Linq;



namespace LightningProtection.Handlers

{

    public class handler_00_delete_parameters : SyncGenericExternalEventHandler<string, string>

    {

        public override object? Clone()

        {

            // Returns a new handler, so Uiapp and Doc start unset in the copy.
            return new handler_00_delete_parameters();

        }



        public override string GetName()

        {

            return $"handler_00_delete_parameters-{Id}";

        }

        private UIApplication? Uiapp { get; set; }

        public Document? Doc { get; set; }



        /// <summary>
        /// Transactions are opened one per item inside this method, and each has its own catch. A
        /// failure on one name is logged and the loop moves on to the next name, so earlier
        /// removals stay committed.
        /// </summary>
        protected override string Handle(UIApplication uiapp, string parameter)

        {

            AppMain.LoggerShow(GetName());

            UIDocument uidoc = uiapp.ActiveUIDocument;

            Uiapp = uiapp;

            Document? doc = uidoc.Document;

            Doc = doc;

            bool isEdited = true;

            AppMain.LoggerShow("deleteing ОК");

            string deletStr = "";

            try

            {

                // Это папка плагина Revit 

                string pluginAssemblyFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                //  Ниже получается путь к папке ресурсов. Но к сожалению папка ресурсов не попадает в публикацию

                string resourceFolderPath = System.IO.Path.Combine(pluginAssemblyFolder, "res");



                string fopFilePath = System.IO.Path.Combine(resourceFolderPath, "ФОП.txt");



                IEnumerable<Element>? allParams = new FilteredElementCollector(doc).OfClass(typeof(SharedParameterElement));

                #region Отладочный блок выводы в лог инфо и существующих параметров



                List<Element> список = new List<Element>();

                foreach (var param in allParams)

                {

                    список.Add(param);

                }



                #endregion



                #region Удаление параметров



                // Список параметров для удаления

                List<string> paramsToDelete = new List<string>

                {

                    "ATP_MEP_Дата выдачи задания",

                    "ATP_MEP_Имя пользователя",

                    "ATP_OPN_ID элемента_1",

                    "ATP_OPN_ID элемента_2",

                    "ATP_OPN_Вент решетка",

                    "ATP_OPN_Задание",

                    "ATP_OPN_Комментарии",

                    "ATP_OPN_Лючок",

                    "ATP_OPN_Номер отверстия_текст",

                    "ATP_OPN_Отв_Габариты",

                    "ATP_OPN_Отв_Глубина",

                    "ATP_OPN_Отв_Диаметр",

                    "ATP_OPN_Отв_Длина_A",

                    "ATP_OPN_Отв_Длина_B",

                    "ATP_OPN_Отв_Отметка_текст",

                    "ATP_OPN_Отв_Тип",

                    "ATP_OPN_Расположение отверстия_1",

                    "ATP_OPN_Расположение отверстия_2",

                    "ATP_OPN_Статус отверстия",

                    "ATP_OPN_Уточнение",

                    "b",

                    "ATP_OPN_Отв_Канал",

                    "ADSK_Размер_Объем",

                    "ADSK_Размер_Площадь",

                    "ATP_OPN_Выдано как задание",

                    "ATP_OPN_Комментарий от АР",

                    "ATP_OPN_Комментарий от КР",

                    "ATP_OPN_Согласовано АР",

                    "ATP_OPN_Согласовано КР",

                    "Id венткороба/трубы/лотка",

                    "Id стены/перекрытия"



                };

                // This header line opens the report, and every attempt from both passes is
                // appended after it.
                deletStr += "будут удалены:\n";

                // Получаем привязки параметров

                BindingMap bindings = doc.ParameterBindings;

                // All definitions are first copied into parameterDefinitions. The removals below
                // then iterate that list rather than the live binding map they change.
                DefinitionBindingMapIterator iterator = bindings.ForwardIterator();

                List<Definition> parameterDefinitions = new List<Definition>();

                // Получаем все определения параметров из привязок

                while (iterator.MoveNext())

                {

                    Definition definition = iterator.Key;

                    parameterDefinitions.Add(definition);

                }



                // One preprocessor instance is created here and attached to every transaction in
                // both passes.
                MessageDescriptionGatheringPreprocessor mh = new MessageDescriptionGatheringPreprocessor();

                // Ищем параметры по имени и удаляем их

                foreach (string parameterName in paramsToDelete)

                {

                    // Each listed name is compared with every collected definition using exact,
                    // case-sensitive Equals. If several definitions share a name, each one gets
                    // its own transaction.
                    foreach (var item in parameterDefinitions)

                    {

                        if (item.Name.Equals(parameterName))

                        {

                            try

                            {

                                using (Transaction transaction = new Transaction(doc, $"удаление параметров .."))

                                {



                                    // The preprocessor is attached through the transaction's
                                    // failure-handling options before Start, so it is in place
                                    // when failures are reported at Commit.
                                    FailureHandlingOptions failureHandlingOptions = transaction.GetFailureHandlingOptions();

                                    failureHandlingOptions.SetFailuresPreprocessor(mh);

                                    transaction.SetFailureHandlingOptions(failureHandlingOptions);



                                    transaction.Start();

                                    // Remove returns whether the binding was removed, and that
                                    // result is written to the report as True or False.
                                    bool removed = bindings.Remove(item);

                                    // Each line from this pass ends with a comma, for example
                                    // "параметр b удален? - True,"; the final Trim call removes
                                    // the last one.
                                    deletStr += $"параметр {parameterName} удален? - {removed},\n";

                                    transaction.Commit();

                                }

                            }

                            catch (Exception ex)

                            {

                                AppMain.LoggerShow(ex.ToString());

                            }

                        }

                    }



                }



                #endregion



                #region Дополнительное удаление



                // Список параметров для удаления

                List<string> sList = new List<string>

                {

                    "ATP_MEP_Дата выдачи задания",

                    "ATP_MEP_Имя пользователя",

                    "ATP_OPN_ID элемента_1",

                    "ATP_OPN_ID элемента_2",

                    "ATP_OPN_Вент решетка",

                    "ATP_OPN_Задание",

                    "ATP_OPN_Комментарии",

                    "ATP_OPN_Лючок",

                    "ATP_OPN_Номер отверстия_текст",

                    "ATP_OPN_Отв_Габариты",

                    "ATP_OPN_Отв_Глубина",

                    "ATP_OPN_Отв_Диаметр",

                    "ATP_OPN_Отв_Длина_A",

                    "ATP_OPN_Отв_Длина_B",

                    "ATP_OPN_Отв_Отметка_текст",

                    "ATP_OPN_Отв_Тип",

                    "ATP_OPN_Расположение отверстия_1",

                    "ATP_OPN_Расположение отверстия_2",

                    "ATP_OPN_Статус отверстия",

                    "ATP_OPN_Уточнение",

                    "b",

                    "ATP_OPN_Отв_Канал",

                    "ADSK_Размер_Объем",

                    "ADSK_Размер_Площадь",

                    "ATP_OPN_Выдано как задание",

                    "ATP_OPN_Комментарий от АР",

                    "ATP_OPN_Комментарий от КР",

                    "ATP_OPN_Согласовано АР",

                    "ATP_OPN_Согласовано КР",

                    "Id венткороба/трубы/лотка",

                    "Id стены/перекрытия"



                };

                // БЛОК ДОПОЛНИТЕЛЬНОГО УДАЛЕНИЯ ПАРАМЕТРОВ

                foreach (string name in sList)

                {

                    // The collector is rebuilt for each name, so every lookup sees the document as
                    // left by earlier deletions in this loop.
                    allParams = from element in new FilteredElementCollector(doc).OfClass(typeof(SharedParameterElement))

                                where ((element.Name.Equals(name)))

                                select element;



                    if (allParams != null)

                    {

                        // Only the first element with that name is deleted for each listed name;
                        // when nothing matches, the name is skipped without a report line.
                        Element param = allParams.FirstOrDefault();

                        if (param == null)

                            continue;

                        try

                        {

                            #region Транзакция

                            using (Transaction transaction = new Transaction(doc, $"удаление параметров .."))

                            {



                                FailureHandlingOptions failureHandlingOptions = transaction.GetFailureHandlingOptions();

                                failureHandlingOptions.SetFailuresPreprocessor(mh);

                                transaction.SetFailureHandlingOptions(failureHandlingOptions);



                                transaction.Start();



                                // Deleting the SharedParameterElement itself is the second way of
                                // removing a name, separate from unbinding its definition in the
                                // first pass.
                                var k = doc.Delete(param.Id);

                                // The line is appended before Commit, so the report says an
                                // attempt was made even if Commit then throws.
                                deletStr = deletStr + "попытка удалить " + name + "\n";

                                transaction.Commit();

                            }

                            #endregion

                        }

                        catch (Exception ex)

                        {

                            AppMain.LoggerShow(ex.ToString());

                        }

                    }

                }





                #endregion



                // Trim removes surrounding whitespace, then Trim(',') removes a trailing comma.
                // For example, "...удален? - True,\n" becomes "...удален? - True" when the last
                // report line comes from the first pass.
                deletStr = deletStr.Trim().Trim(',');

                AppMain.LoggerShow(deletStr);

            }

            catch (Exception ex)

            {

                // This outer catch covers failures outside the per-item transactions, such as
                // reading the binding map; they are only logged.
                AppMain.LoggerShow(ex.ToString());

            }



            return "";

        }



    }

}
