/*
 * Returns the document's duct-fitting families that have exactly two connectors pointing in
 * opposite directions, sorted by name, in an ObservableCollection. It opens each candidate family
 * with EditFamily, counts its connector elements, compares their Z bases, and closes the family
 * without saving. Any exception is logged. The collection is filled only after the whole loop
 * finishes, so an error anywhere gives an empty result rather than a partial one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using RevitAsync.ExternalEvents;

namespace SolvoRio.Handlers
{
    /// <summary>
    /// External event handler whose string input is not used; its result is the filtered family
    /// list.
    /// </summary>
    public class handler_15_get_fitting_families_in_doc : SyncGenericExternalEventHandler<string, ObservableCollection<Family>>

    {

        public override object Clone()
        {

            return new handler_15_get_fitting_families_in_doc();

        }

        public override string GetName()
        {

            return string.Format("handler_15_get_fitting_families_in_doc-{0}", Id);

        }

        protected override ObservableCollection<Family> Handle(UIApplication uiapp, string stringParameter)
        {

            AppMain.LoggerShow(GetName());

            var uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            var doc = uidoc.Document;
            Doc = doc;

            ObservableCollection<Family> families = new ObservableCollection<Family>();

            try
            {
                // Starts from every Family whose category is OST_DuctFitting, whatever its
                // connector layout.
                List<Family> allFamilies =
                    new FilteredElementCollector(doc)
                        .OfClass(typeof (Family))
                        .Cast<Family>()
                        .Where(f => f.FamilyCategoryId.IntegerValue == (int) BuiltInCategory.OST_DuctFitting)
                        .ToList();
                List<Family> deskFamilies = new List<Family>();

                foreach (Family f in allFamilies)
                {
                    // EditFamily opens a separate family document for each candidate; Revit does
                    // not allow this while a transaction is open in the project document.
                    Document familyDoc = doc.EditFamily(f);
                    try
                    {
                        var connectors = new FilteredElementCollector(familyDoc).OfCategory(BuiltInCategory.OST_ConnectorElem).Cast<ConnectorElement>().ToArray();
                        // Exactly two connectors are required; a tee with three, or a family with
                        // none, is left out.
                        if (connectors.Count() == 2)
                        {
                            // The connectors must face opposite ways: Z bases (0,0,1) and (0,0,-1)
                            // match, while (0,0,1) and (1,0,0) do not.
                            if (connectors[0].CoordinateSystem.BasisZ.IsAlmostEqualTo(-connectors[1].CoordinateSystem.BasisZ))
                            {
                                deskFamilies.Add(f);
                            }
                        }
                    }
                    finally
                    {
                        // The finally block closes the family document without saving, even when
                        // reading its connectors throws.
                        familyDoc.Close(false);
                    }
                }

                // Sorting by Name gives the caller a stable alphabetical order.
                deskFamilies = (from x in deskFamilies
                                orderby x.Name
                                select x).ToList();


                if (deskFamilies != null)
                {
                    foreach (Family f in deskFamilies)
                    {

                        families.Add(f);

                    };
                }

            }
            catch (Exception exception)
            {
                // Nothing has been added to families before this point, so after an exception the
                // caller receives an empty collection.
                AppMain.LoggerShow(exception.ToString());
            }
            return families;
        }

        private UIApplication Uiapp { get; set; }

        public Document Doc { get; set; }

    }

}
