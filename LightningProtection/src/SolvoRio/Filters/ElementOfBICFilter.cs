/*
 * Restricts interactive element picking in Revit to elements whose category matches one of a list
 * of built-in categories. Walls are the default list. Picking references such as faces or edges is
 * always refused.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;

namespace SolvoRio.Filters
{
    public class ElementOfBICFilter : ISelectionFilter
    {
        private List<BuiltInCategory> _builtInCategories { get; set; }
        public ElementOfBICFilter()
        {
            _builtInCategories = new List<BuiltInCategory>() { BuiltInCategory.OST_Walls};
        }
        public ElementOfBICFilter(List<BuiltInCategory> builtInCategories)
        {
            // The caller's list is stored, not copied, so later changes to it change what the
            // filter accepts.
            _builtInCategories = builtInCategories;
        }
        public bool AllowElement(Element elem)
        {
            // Elements without a category, such as some internal elements, are rejected before any
            // comparison.
            if (elem.Category != null)
            {
                foreach (BuiltInCategory bic in _builtInCategories)
                {
                    // The category id's integer is compared with the enum's numeric value; a
                    // duplicate entry in the list only repeats a check.
                    if (elem.Category.Id.IntegerValue == (int)bic)
                    {
                        return true;
                    }
                }
            }
            else
            {
                return false;
            }
            return false;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
