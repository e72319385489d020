/*
 * Lists every duct-fitting family in the document whose definition has exactly two connector
 * elements pointing in opposite directions, sorted by name. It returns them as an
 * ObservableCollection. Candidates are chosen by family category, and each is opened with
 * EditFamily so its connector elements can be counted and compared. Matches gather in a plain list
 * that is sorted and copied into the result only after every family has been checked. An exception
 * anywhere in that loop is logged and leaves the returned collection empty.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.UI.Selection.Event;
using LightningProtection.Filters;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using RevitAsync.ExternalEvents;
using System.Collections;
using System.Collections.ObjectModel;
using ApplicationServices = Autodesk.Revit.ApplicationServices;
using DB = Autodesk.Revit.DB;

namespace LightningProtection.Handlers
{

    public class handler_15_get_fitting_families_in_doc :
        SyncGenericExternalEventHandler<string, ObservableCollection<DB.Family>>
    {
        public override object Clone() => new handler_15_get_fitting_families_in_doc();
        public override string GetName() => this.GetType().Name ?? "";
        private UIApplication? Uiapp { get; set; }
        public Document Doc { get; set; }

        protected override ObservableCollection<DB.Family> Handle(UIApplication uiapp, string stringParameter)
        {
            AppMain.LoggerShow("-> " + GetName());

            UIDocument uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            Document doc = uidoc.Document;
            Doc = doc;
            ObservableCollection<Autodesk.Revit.DB.Family> result = new ObservableCollection<Autodesk.Revit.DB.Family>();
            IEnumerable<DB.Family> holders = null;
            try
            {
                // ToList runs the collector once; the family category id is compared numerically
                // with the duct-fitting built-in category.
                holders = new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>().Where(f => f.FamilyCategoryId.GetValue() == (long)BuiltInCategory.OST_DuctFitting).ToList();
                List<Family> holdersList = new List<Family>();
                foreach (var h in holders)
                {
                    // Every duct-fitting family is opened for editing to count its connectors, so
                    // this cost grows with the number of fitting families; each opened document
                    // is closed once checked.
                    Document fdoc = doc.EditFamily(h);
                    try
                    {
                        ConnectorElement[] connector_elements = new FilteredElementCollector(fdoc).OfCategory(BuiltInCategory.OST_ConnectorElem).Cast<ConnectorElement>().ToArray();
                        // For example, BasisZ (0,1,0) and (0,-1,0) pass. A tee fails the count,
                        // and an elbow with (1,0,0) and (0,1,0) fails the direction test.
                        if (connector_elements.Count() == 2)
                        {
                            if (connector_elements[0].CoordinateSystem.BasisZ.IsAlmostEqualTo(-connector_elements[1].CoordinateSystem.BasisZ))
                            {
                                holdersList.Add(h);
                            }
                        }
                    }
                    finally
                    {
                        // The family document is closed without saving, also when reading its
                        // connectors throws.
                        fdoc.Close(false);
                    }
                }
                // OrderBy is stable and uses the default string comparer, so families with equal
                // names keep their collector order.
                holdersList = holdersList.OrderBy(x => x.Name).ToList();
                if (holdersList != null)
                {
                    foreach (var item in holdersList)
                    {
                        result.Add(item);
                    }
                }
            }
            catch (Exception c)
            {
                // The error is logged and the result is still returned, holding nothing if the
                // loop did not finish.
                AppMain.LoggerShow(c.ToString());
            }
            AppMain.LoggerShow("<- " + GetName());
            return result;
        }
    }
}
