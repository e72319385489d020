/*
 * Copies a duct type whose name matches the given conductor type into the active document and
 * returns it. The type comes from a separate template project opened from
 * AppMain.ConductorsRevitFilePath. Candidates are taken only from ducts placed in that template.
 * The copy runs in its own transaction, and only when no duct type with exactly that name is
 * already loaded. In every other case the handler returns null: the type is already present, the
 * template has no match, or an exception occurs. Exceptions are logged first.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using RevitAsync.ExternalEvents;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace LightningProtection.Handlers
{
    public class handler_03_load_duct_type : SyncGenericExternalEventHandler<ConductorType, DuctType>
    {
        public override object Clone() =>
            new handler_03_load_duct_type();
        public override string GetName() =>
            $"{nameof(handler_03_load_duct_type)}-{Id}";

        private UIApplication Uiapp { get; set; } = null;
        public Document Doc { get; set; } = null;
        protected override DuctType Handle(UIApplication uiapp, ConductorType ct)
        {
            // Exact, case-sensitive name comparison decides whether a copy is needed at all.
            bool thisTypePresentInDoc(string typeName, List<DuctType> ductTypes)
            {
                foreach (var dt in ductTypes)
                {
                    if (dt.Name.Equals(typeName))
                    {
                        return true;
                    }
                }
                return false;
            }
            AppMain.LoggerShow(GetName());
            var uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            var doc = uidoc.Document;
            Doc = doc;

            var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            try
            {
                var conductorsDoc = uiapp.Application.OpenDocumentFile(AppMain.ConductorsRevitFilePath);
                // Because the types are read from Duct instances rather than from DuctType
                // elements, a template type used by no duct is never found. The list can also hold
                // one type several times.
                var ducts = new FilteredElementCollector(conductorsDoc).OfClass(typeof(Duct)).ToElements();
                List<DuctType> ductTypes = new List<DuctType>();
                foreach(var element in ducts)
                {
                    if(element as Duct is Duct duct)
                    {
                        ductTypes.Add(duct.DuctType);
                    }
                }
                var loadedDucts = new FilteredElementCollector(doc).OfClass(typeof(DuctType)).ToElements();
                List<DuctType> loadedDuctTypes = new List<DuctType>();
                foreach (var element in loadedDucts)
                {
                    if (element as DuctType is DuctType ductType)
                    {
                        loadedDuctTypes.Add(ductType);
                    }
                }

                ICollection<ElementId> elmnts = null;

                // If the name is already loaded, elmnts stays null and the method returns null,
                // not the existing type.
                if (!thisTypePresentInDoc(ct.Name, loadedDuctTypes))
                {
                    try
                    {
                        using (Transaction t = new Transaction(doc, $"загрузить тип {ct?.Name}"))
                        {
                            t.Start();
                            DuctType copyType = null;
                            // The first match wins, so repeated entries from several ducts do no
                            // harm.
                            foreach (var ductType in ductTypes)
                            {
                                if (ductType.Name.Equals(ct.Name))
                                {
                                    copyType = ductType;
                                    break;
                                }
                            }

                            if (copyType != null)
                            {
                                var ids = new List<ElementId>() { copyType.Id };
                                var copyOptions = new CopyPasteOptions();
                                CustomCopyHandler handler = new CustomCopyHandler();
                                // Revit consults this handler when a copied type's name clashes
                                // with a type already in the target document.
                                copyOptions.SetDuplicateTypeNamesHandler(handler);
                                // A null transform copies without moving. The returned ids are the
                                // newly created elements in doc.
                                elmnts = ElementTransformUtils.CopyElements(conductorsDoc, ids, doc, null, copyOptions);
                            }


                            t.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                    }
                }

                if (elmnts != null)
                {
                    // The copy can bring dependent elements along, so the first id that resolves
                    // to a DuctType is returned.
                    foreach (var id in elmnts)
                    {
                        if (doc.GetElement(id) as DuctType is DuctType ductType)
                        {
                            return ductType;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }


            return null;
        }
    }
}
