/*
 * Makes a duct type named after parameter.ConductorType available in the active document by
 * copying it from parameter.SourceDoc. Source types are taken only from ducts actually placed in
 * the source document, while the active document is searched across all its DuctType elements. If
 * no type there has the wanted name, the first matching source type is copied inside one
 * transaction, with CustomCopyHandler set as the duplicate-type-names handler. The copied DuctType
 * is returned. Null is returned when the type already exists, when no placed source duct uses it,
 * or when a step throws.
 */
using Autodesk.Revit.DB;

using Autodesk.Revit.DB.Mechanical;

using Autodesk.Revit.UI;

using RevitAsync.ExternalEvents;

using System;

using System.Collections.Generic;




namespace LightningProtection.Handlers

{
    public class handler_03_load_duct_type : SyncGenericExternalEventHandler<handler_03_parameter, DuctType>

    {

        public override object? Clone()

        {

            return new handler_03_load_duct_type();

        }



        public override string GetName() => this.GetType().Name ?? "";



        private UIApplication? Uiapp { get; set; }

        public Document? Doc { get; set; }



        /// <summary>
        /// This method returns early with the copied type before reaching the "&lt;- " log line;
        /// only the null paths log it.
        /// </summary>
        protected override DuctType? Handle(UIApplication uiapp, handler_03_parameter parameter)

        {

            AppMain.LoggerShow("-> " + GetName());

            UIDocument uidoc = uiapp.ActiveUIDocument;

            Document? doc = uidoc.Document;



            // The source document and wanted type come from the caller, while doc is always the
            // active document and is the target of the copy.
            Document? document = parameter.SourceDoc;

            ConductorType conductorType = parameter.ConductorType;



            string folderPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);



            try

            {

                // получаем все воздуховоды - нам достаточно знать их тип - из них мы выбираем тот что нам нужен

                var сollectorDucts = new FilteredElementCollector(document)

                                                         .OfClass(typeof(Autodesk.Revit.DB.Mechanical.Duct))

                                                         .ToElements();



                // The list gets one entry per placed duct, so a type can appear many times; the
                // search below stops at the first match.
                List<Autodesk.Revit.DB.Mechanical.DuctType> ductTypesDesireServerModel = new List<Autodesk.Revit.DB.Mechanical.DuctType>();

                //загружаем типы воздуховодов

                foreach (Element element in сollectorDucts)

                {

                    var duct = element as Duct;

                    if (duct != null)

                    {

                        ductTypesDesireServerModel.Add(duct.DuctType);

                    }

                }



                //загружаем из документа все типы воздуховодов что есть

                var ductTypesCollector = new FilteredElementCollector(doc)

                                                         .OfClass(typeof(Autodesk.Revit.DB.Mechanical.DuctType))

                                                         .ToElements();



                List<Autodesk.Revit.DB.Mechanical.DuctType> ductTypesModel = new List<Autodesk.Revit.DB.Mechanical.DuctType>();



                foreach (Element element in ductTypesCollector)

                {

                    var ductType = element as DuctType;

                    if (ductType != null)

                    {

                        ductTypesModel.Add(ductType);

                    }

                }



                ICollection<ElementId>? ducsIds = null;



                try

                {

                    // Проверяем, существует ли тип с указанным именем

                    if (!ExistsTypeInModel(conductorType.Name, ductTypes: ductTypesModel))

                    {

                        try

                        {



                            // The transaction is opened on the target document, since CopyElements
                            // creates elements there.
                            using (Transaction transaction = new Transaction(doc, $"загрузить тип {conductorType?.Name}"))

                            {



                                transaction.Start();



                                try

                                {

                                    DuctType? ductType = null;



                                    foreach (var item in ductTypesDesireServerModel)

                                    {

                                        // Names must match exactly, including case, the same rule
                                        // ExistsTypeInModel uses.
                                        if (item.Name.Equals(conductorType.Name))

                                        {

                                            ductType = item;

                                            break;

                                        }

                                    }



                                    if (ductType != null)

                                    {
                                        CopyPasteOptions copyPasteOptions = new CopyPasteOptions();
                                        // CustomCopyHandler is consulted if the copied type's name
                                        // clashes with a type name already in the target document.
                                        copyPasteOptions.SetDuplicateTypeNamesHandler(new CustomCopyHandler());
                                        // The null transform copies the type as is; the returned
                                        // ids are the new elements in doc, and they are searched
                                        // below for the DuctType.
                                        ducsIds = ElementTransformUtils.CopyElements(
                                            document,
                                            new List<ElementId> { ductType.Id },
                                            doc,
                                            null,
                                            copyPasteOptions);

                                    }



                                    // Commit runs even when no matching source type was found,
                                    // leaving an empty transaction and ducsIds still null.
                                    transaction.Commit();



                                }

                                catch (Exception ex2)

                                {

                                    // Errors during the copy are logged and the transaction is
                                    // rolled back, so ducsIds stays null and the method ends up
                                    // returning null.
                                    AppMain.LoggerShow(ex2.ToString());

                                    // Откатываем транзакцию, если произошла ошибка

                                    if (transaction.HasStarted())

                                    {

                                        transaction.RollBack();

                                    }

                                }



                            }

                        }

                        catch (Exception ex)

                        {

                            AppMain.LoggerShow(ex.ToString());

                        }

                    }

                }

                catch (Exception ex)

                {

                    AppMain.LoggerShow(ex.ToString());

                }



                // The first copied id that resolves to a DuctType in the active document is
                // returned.
                if (ducsIds != null && ducsIds.Count > 0)

                {

                    foreach (var ductsId in ducsIds)

                    {

                        try

                        {

                            var k = doc.GetElement(ductsId) as Autodesk.Revit.DB.Mechanical.DuctType;

                            if (k != null)

                            {

                                return k;

                            }

                        }

                        catch (Exception ex)

                        {

                            AppMain.LoggerShow(ex.ToString());

                        }

                    }
                }

            }

            catch (Exception ex)

            {



                AppMain.LoggerShow(ex.ToString());

            }



            AppMain.LoggerShow("<- " + GetName());

            return null;

        }



        /// <summary>
        /// Checks by linear scan for an exact, case-sensitive name match; an empty list gives
        /// false. The method is internal static, so it needs no handler instance.
        /// </summary>
        internal static bool ExistsTypeInModel(string typeName, List<DuctType> ductTypes)

        {

            foreach (var item in ductTypes)

            {

                if (item.Name.Equals(typeName))

                    return true;

            };

            return false;

        }



    }

}
