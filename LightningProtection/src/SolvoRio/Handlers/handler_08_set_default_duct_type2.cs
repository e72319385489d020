/*
 * Makes the duct type whose name equals the string parameter the active document's default duct
 * type, through a Revit external event. It scans all duct types for an exact name match, takes the
 * first match, and calls SetDefaultElementTypeId inside its own transaction, rolling back if that
 * call throws. The result is always an empty string, so a missing type or a failure shows up only
 * in the log.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using RevitAsync;
using RevitAsync.ExternalEvents;
using System;
using System.Collections.Generic;

namespace SolvoRio.Handlers
{
    /// <summary>
    /// set_default_duct_type2
    /// </summary>
    public class handler_08_set_default_duct_type2 : SyncGenericExternalEventHandler<string,string>
    {
        /// <summary>
        /// Returns a new instance with no state copied; Uiapp and Doc are set again on every Handle
        /// call.
        /// </summary>
        public override object Clone()
        {
            return new handler_08_set_default_duct_type2();
        }

        public override string GetName()
        {
            return $"{nameof(handler_08_set_default_duct_type2)}-{this.Id}";
        }

        private UIApplication Uiapp { get; set; }
        public Document Doc { get; set; }

        /// <summary>
        /// Параметр parameter - это имя типа воздуховода
        /// </summary>
        /// <param name="uiapp"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        protected override string Handle(UIApplication uiapp, string parameter)
        {
            AppMain.LoggerShow(GetName());
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            Document doc = uidoc.Document;
            Doc = doc;


            try
            {
                Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
                var actView = uiapp.ActiveUIDocument;

                string ductTypeName = parameter;

                List<DuctType> ductTypes = new();
                // A null or empty name skips all work and the handler returns an empty string
                // without opening a transaction.
                if (!string.IsNullOrEmpty(ductTypeName))
                {
                    var ductTypes_ = new FilteredElementCollector(doc).OfClass(typeof(DuctType));
                    // This null check governs the whole foreach that follows, since there are no
                    // braces.
                    if (ductTypes_ != null)
                    foreach (var item in ductTypes_)
                    {
                        if (item is DuctType dt)
                        {
                            // Ordinal, case-sensitive comparison: "Duct A" does not match "duct
                            // a".
                            if (item.Name.Equals(ductTypeName))
                            {
                                    ductTypes.Add(dt);
                            }
                        }
                    }
                    DuctType ductType = null;
                    if (ductTypes.Count > 0)
                    {
                        // When more than one type has the name, the first one the collector yields
                        // is used.
                        ductType = ductTypes[0];
                    }

                    if (ductType is not null)
                    {
                        AppMain.LoggerShow("current dt name: " + ductType.Name);

                        // Revit allows document changes only inside an open transaction, so
                        // setting the default type needs one.
                        using (Transaction t = new(doc, "установить тип воздуховода"))
                        {
                            t.Start();
                            try
                            {
                                doc.SetDefaultElementTypeId(ElementTypeGroup.DuctType, ductType.Id);
                                t.Commit();
                            }
                            catch (Exception ex)
                            {
                                AppMain.LoggerShow(ex.ToString());
                                // Ends the started transaction without applying anything, leaving
                                // the previous default duct type in place.
                                t.RollBack();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the transaction, such as collecting the duct types, and
                // only logs them.
                AppMain.LoggerShow(ex.ToString());
            }
            // Returned on success and failure alike.
            return "";
        }
    }
}
