/*
 * Revit selection filter that lets the user pick only elements whose category is in a given list
 * of built-in categories, with walls as the only category when no list is passed. AllowReference
 * always returns false, so faces, edges and other sub-element references can't be picked.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;

namespace LightningProtection.Filters
{
    public class ElementOfBICFilter : ISelectionFilter
    {
        private List<BuiltInCategory> _builtInCategories { get; set; }
        public ElementOfBICFilter() 
        {
            _builtInCategories = new List<BuiltInCategory>() { BuiltInCategory.OST_Walls };
        }
        public ElementOfBICFilter(List<BuiltInCategory> builtInCategories) 
        {
            _builtInCategories = builtInCategories;
        }

        public bool AllowElement(Element elem)
        {
            if (elem.Category is not null)
            {
                foreach (BuiltInCategory bic in _builtInCategories)
                {
                    // The category id's numeric value is compared with the enum cast to int, and
                    // the first match accepts the element.
                    if (elem.Category.Id.GetValue() == (int)bic) return true;
                }
            }
            else return false;
            return false;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
