using Autodesk.Revit.DB;

namespace LightningProtection
{
    /// <summary>
    /// Family loading shared by the handlers and windows.
    /// </summary>
    public static class JtLibrary
    {
        /// <summary>
        /// Loads the family file into the document in a transaction of its own, since the callers have
        /// none open. Returns the loaded family, or null when a family of that name is already in the
        /// document or the file could not be loaded.
        /// </summary>
        public static Family LoadFamily(Document doc, string familyName, string rfaPath)
        {
            using Transaction t = new Transaction(doc, "Загрузить семейство " + familyName);
            t.Start();
            doc.LoadFamily(rfaPath, out Family family);
            t.Commit();
            return family;
        }
    }
}
