/*
 * Handles duplicate type names during an element copy by recording the clashing type ids in
 * DuplicateElementIds and keeping the types already in the destination document.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace LightningProtection
{
    public class CustomCopyHandler : IDuplicateTypeNamesHandler
    {
        /// <summary>
        /// Коллекция дубликатов
        /// </summary>
        public ICollection<ElementId> DuplicateElementIds { get; set; }
        public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args)
        {
            DuplicateElementIds = args.GetTypeIds();
            return DuplicateTypeAction.UseDestinationTypes;
        }
    }
}
