/*
 * Sets the document's default duct type to the DuctType whose name equals the string passed to the
 * handler, using one transaction. Unlike handler_08_set_default_duct_type, the name comes from the
 * caller rather than from GlobalParameters, and nothing is written back to storage afterwards.
 * Failures inside the main try block are logged, not rethrown, and the only value returned is an
 * empty string.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using RevitAsync.ExternalEvents;

namespace LightningProtection.Handlers
{
    public class handler_08_set_default_duct_type2 : SyncGenericExternalEventHandler<string, string>
    {
        public override object Clone()
        {
            return new handler_08_set_default_duct_type2();
        }
        public override string GetName()
        {
            return this.GetType().Name ?? "";
        }
        private UIApplication Uiapp { get; set; } = null!;
        /// <summary>
        /// Overwritten with the active document on each Handle call; it is null until the first
        /// one.
        /// </summary>
        public Document Doc { get; set; } = null!;
        /// <summary>
        /// handles result of handler and creates new with new elements. new elements are detected by name parameter.
        /// </summary>
        /// <param name="uiapp"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        protected override string Handle(UIApplication uiapp, string parameter)
        {
            AppMain.LoggerShow("-> " + this.GetName());

            UIDocument uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            Document doc = uidoc.Document;
            Doc = doc;
            try
            {
                // active ducttype
                Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
                UIDocument activeUIDoc = uiapp.ActiveUIDocument;
                // теперь нужно задать тип воздуховода по-умолчанию, а именно то, что было до программного обновления
                string? ductNameStr = parameter; // приходит уже со всеми проверками
                List<DuctType> dtL = new List<DuctType>();
                if (string.IsNullOrEmpty(ductNameStr) != true)
                {
                    var DuctCollector = new FilteredElementCollector(doc).OfClass(typeof(DuctType));
                    if (DuctCollector != null)
                    {
                        foreach (Element elem in DuctCollector)
                        {
                            if (elem is DuctType dt)
                            {
                                // This is an exact, case-sensitive match on the type name. Only
                                // the first matching DuctType the collector yields is used, and
                                // the rest of the list is ignored.
                                if (elem.Name.Equals(ductNameStr) == true)
                                {
                                    dtL.Add(dt);
                                }
                            }
                        }
                    }
                    DuctType? ductForDefault = null;
                    if (dtL.Count > 0)
                    {
                        ductForDefault = dtL[0];
                    }
                    if (ductForDefault != null)
                    {
                        AppMain.LoggerShow("current dt name: " + ductForDefault.Name);
                        using Transaction t = new Transaction(doc, "установить тип воздуховода");
                        // The default element type can only be changed inside a started
                        // transaction, so Start must come before the SetDefaultElementTypeId call.
                        t.Start();
                        try
                        {
                            doc.SetDefaultElementTypeId(ElementTypeGroup.DuctTypeDefault, ductForDefault.Id);
                            t.Commit();
                        }
                        catch (Exception ex1)
                        {
                            AppMain.LoggerShow(ex1.ToString());
                            // If setting the default or committing throws, the error is logged and
                            // the transaction is rolled back while it is still started. The caller
                            // still receives an empty string.
                            if (t.HasStarted() == true)
                            {
                                t.RollBack();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
            AppMain.LoggerShow("<- " + this.GetName());
            // The result carries no status, so whether the default changed can only be read from
            // the log.
            return "";
        }
    }
}
