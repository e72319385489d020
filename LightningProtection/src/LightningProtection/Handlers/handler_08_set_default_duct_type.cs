/*
 * Makes a stored duct type the document's default again. It reads a duct type name through
 * GlobalParameters, finds the first DuctType with exactly that name, and sets it as
 * DuctTypeDefault inside its own transaction. It then writes the name back to storage. The string
 * parameter plays no part in the choice, and Doc only keeps the last document handled. Errors
 * inside the main try block are logged and swallowed, and the only value returned is an empty
 * string.
 */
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
    public class handler_08_set_default_duct_type : SyncGenericExternalEventHandler<string, string>
    {
        public override object Clone()
        {
            return new handler_08_set_default_duct_type();
        }
        public override string GetName()
        {
            return this.GetType().Name ?? "";
        }
        private UIApplication Uiapp { get; set; } = null!;
        /// <summary>
        /// Set to the active document at the start of every Handle call and left there afterwards.
        /// It is null until the first call.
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
                string? ductNameStr = GlobalParameters.GetSavedCurrentDuctType_Молниезащита_Name(doc);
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
                                // string.Equals is an ordinal, case-sensitive comparison, so a
                                // stored "Round" does not match a type named "round". When several
                                // types share the name, the one the collector yields first is
                                // used.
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
                        AppMain.LoggerShow("активный тип воздуховода: " + ductForDefault.Name);
                        using Transaction t = new Transaction(doc, "установить тип");
                        // SetDefaultElementTypeId changes the document, so it has to run between
                        // Start and Commit of a transaction.
                        t.Start();
                        try
                        {
                            doc.SetDefaultElementTypeId(ElementTypeGroup.DuctTypeDefault, ductForDefault.Id);
                            t.Commit();
                        }
                        catch (Exception ex1)
                        {
                            AppMain.LoggerShow(ex1.ToString());
                            // Errors from setting the default or committing are logged and not
                            // rethrown. Rollback is attempted only while the transaction is still
                            // started.
                            if (t.HasStarted() == true)
                            {
                                t.RollBack();
                            }
                        }
                        // This sits after the inner try/catch, so the name is written back whether
                        // the commit succeeded or was rolled back.
                        GlobalParameters.SaveCurrentDuctType_Молниезащита_Name(doc, ductForDefault.Name);
                    }
                    else
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
            AppMain.LoggerShow("<- " + this.GetName());
            return "";
        }
    }
}
