/*
 * Every value lives under a fixed name. Getters look it up through
 * GlobalParametersManager.FindByName and fall back to a default when the parameter is missing or
 * holds another value type. Setters create the parameter on the first save and overwrite its value
 * after that.
 */
using Autodesk.Revit.DB;

namespace LightningProtection
{
    /// <summary>
    /// The project's default settings, kept in the document as Revit global parameters: the conductor types
    /// of lightning protection, grounding and down conductors by name, and the height above level and the
    /// grid steps in millimetres. An unset name reads as "", an unset number as 0. Each Save opens its own
    /// transaction, since the windows and handlers call it with none open.
    /// </summary>
    public static class GlobalParameters
    {
        /// <summary>
        /// These strings are the lookup keys. Renaming one makes Find miss values already saved
        /// under the old name, so its getter returns the default and the next save creates a second
        /// parameter.
        /// </summary>
        private const string Молниезащита_Name = "МЗиЗ Тип проводника молниезащиты";
        private const string Заземление_Name = "МЗиЗ Тип проводника заземления";
        private const string Tokootvod_Name = "МЗиЗ Тип токоотвода";
        private const string DuctHeightAboveLevel = "МЗиЗ Высота проводника над уровнем, мм";
        private const string TokootvodHeightAboveLevel = "МЗиЗ Высота токоотвода над уровнем, мм";
        private const string VerticalStep = "МЗиЗ Шаг сетки по вертикали, мм";
        private const string HorizontalStep = "МЗиЗ Шаг сетки по горизонтали, мм";

        /// <summary>
        /// FindByName gives the invalid id when no global parameter has that name. GetElement then
        /// yields null, and the as-cast keeps that null.
        /// </summary>
        private static GlobalParameter? Find(Document doc, string name) =>
            doc.GetElement(GlobalParametersManager.FindByName(doc, name)) as GlobalParameter;

        /// <summary>
        /// A parameter whose value is not a StringParameterValue, for example one created as an
        /// integer, also reads as the empty string.
        /// </summary>
        private static string GetString(Document doc, string name) =>
            (Find(doc, name)?.GetValue() as StringParameterValue)?.Value ?? "";

        /// <summary>
        /// Likewise, a string or double value reads as 0, so a saved 1500 comes back as 1500 only
        /// when it was stored as an integer.
        /// </summary>
        private static int GetInt(Document doc, string name) =>
            (Find(doc, name)?.GetValue() as IntegerParameterValue)?.Value ?? 0;

        private static void Save(Document doc, string name, ForgeTypeId specTypeId, ParameterValue value)
        {
            using Transaction t = new Transaction(doc, name);
            t.Start();
            // specTypeId matters only when the parameter is created; an existing parameter keeps
            // the type it was made with.
            GlobalParameter parameter = Find(doc, name) ?? GlobalParameter.Create(doc, name, specTypeId);
            parameter.SetValue(value);
            // Commit makes the value persist. If SetValue throws instead, disposing the started
            // transaction rolls back a parameter created just before.
            t.Commit();
        }

        public static string GetSavedCurrentDuctType_Молниезащита_Name(Document doc) => GetString(doc, Молниезащита_Name);
        public static string GetSavedCurrentDuctType_Заземление_Name(Document doc) => GetString(doc, Заземление_Name);
        public static string GetSavedTokootvodTypeName(Document doc) => GetString(doc, Tokootvod_Name);
        public static int GetSavedDuctHeightAboveLevel(Document doc) => GetInt(doc, DuctHeightAboveLevel);
        public static int GetSavedTokootvodHeightAboveLevel(Document doc) => GetInt(doc, TokootvodHeightAboveLevel);
        public static int GetSavedVerticalStep(Document doc) => GetInt(doc, VerticalStep);
        public static int GetSavedHorizontalStep(Document doc) => GetInt(doc, HorizontalStep);

        public static void SaveCurrentDuctType_Молниезащита_Name(Document doc, string name) =>
            Save(doc, Молниезащита_Name, SpecTypeId.String.Text, new StringParameterValue(name));
        public static void SaveCurrentDuctType_Заземление_Name(Document doc, string name) =>
            Save(doc, Заземление_Name, SpecTypeId.String.Text, new StringParameterValue(name));
        public static void SaveCurrentTokootvodName(Document doc, string name) =>
            Save(doc, Tokootvod_Name, SpecTypeId.String.Text, new StringParameterValue(name));
        /// <summary>
        /// Values are whole millimetres, so a fractional height has to be rounded before it reaches
        /// this method.
        /// </summary>
        public static void SaveDuctHeightAboveLevel(Document doc, int mm) =>
            Save(doc, DuctHeightAboveLevel, SpecTypeId.Int.Integer, new IntegerParameterValue(mm));
        public static void SaveVerticalStep(Document doc, int mm) =>
            Save(doc, VerticalStep, SpecTypeId.Int.Integer, new IntegerParameterValue(mm));
        public static void SaveHorizontalStep(Document doc, int mm) =>
            Save(doc, HorizontalStep, SpecTypeId.Int.Integer, new IntegerParameterValue(mm));
    }
}
