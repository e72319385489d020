/*
 * Finds the first duct-fitting family whose name ends with a fixed suffix and whose definition has
 * exactly two connector elements facing opposite ways, and returns it. It returns null when none
 * matches. Each named candidate is opened with EditFamily so its connector elements can be read
 * from the family document. Candidates are checked in collector order, and the search stops at the
 * first match. Exceptions are logged and do not propagate.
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
using System.Collections.ObjectModel;

using ApplicationServices = Autodesk.Revit.ApplicationServices;
using DB = Autodesk.Revit.DB;

namespace LightningProtection.Handlers
{
    public class handler_15_2_get_compensator_family_in_doc :
        SyncGenericExternalEventHandler<string, DB.Family>
    {
        public override object Clone() => new handler_15_2_get_compensator_family_in_doc();
        public override string GetName() => this.GetType().Name ?? "";
        private UIApplication? Uiapp { get; set; }
        public Document Doc { get; set; }

        protected override DB.Family Handle(UIApplication uiapp, string stringParameter)
        {
            AppMain.LoggerShow("-> " + GetName());

            UIDocument uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            Document doc = uidoc.Document;
            Doc = doc;

            ObservableCollection<Autodesk.Revit.DB.Family> result = new ObservableCollection<Autodesk.Revit.DB.Family>();
            Family h = null;
            try
            {
                // Families are matched on their family category id, compared numerically with the
                // duct-fitting built-in category.
                var fams = new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>().Where(f => f.FamilyCategoryId.GetValue() == (long)BuiltInCategory.OST_DuctFitting).ToList();
                foreach (var f in fams)
                {
                    // EndsWith(string) compares using the current culture, and the suffix must
                    // match exactly at the end of the name.
                    if (f.Name.EndsWith("_Компенсатор_МС"))
                    {
                        // Each matching family is opened for editing to read its connector
                        // elements, and the opened document is closed without saving.
                        Document fdoc = doc.EditFamily(f);
                        try
                        {
                            ConnectorElement[] connector_elements = new FilteredElementCollector(fdoc).OfCategory(BuiltInCategory.OST_ConnectorElem).Cast<ConnectorElement>().ToArray();
                            if (connector_elements.Count() == 2)
                            {
                                // Opposite Z directions, such as (0,0,1) and (0,0,-1), mark a
                                // straight two-ended fitting; elbows and tees fail this test.
                                if (connector_elements[0].CoordinateSystem.BasisZ.IsAlmostEqualTo(-connector_elements[1].CoordinateSystem.BasisZ))
                                {
                                    h = f;
                                    // The first family to pass wins; the remaining families are
                                    // not opened.
                                    break;
                                }
                            }
                        }
                        finally
                        {
                            // Being in finally, the close also runs when break leaves the loop or
                            // the collector throws.
                            fdoc.Close(false);
                        }
                    }
                }
            }
            catch (Exception c)
            {
                // The handler returns whatever h holds when the error occurs, which is null unless
                // a match was already found.
                AppMain.LoggerShow(c.ToString());
            }
            AppMain.LoggerShow("<- " + GetName());

            return h;
        }
    }
}
