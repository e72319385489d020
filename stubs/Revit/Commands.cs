// Stand-in for the session around a command (Autodesk.Revit.UI, .DB): the ducts the user draws in a posted Duct command,
// task dialogs and the failure handling of transactions.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
    public enum FailureProcessingResult { Continue = 0 }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public partial class FailureMessageAccessor
    {
        private readonly string description;
        internal FailureMessageAccessor(string description) { this.description = description; }
        public string GetDescriptionText() => description;
    }

    /// <summary>The failures a transaction meets; the stand-in's model raises none.</summary>
    public partial class FailuresAccessor
    {
        private readonly List<FailureMessageAccessor> messages = new List<FailureMessageAccessor>();
        public IList<FailureMessageAccessor> GetFailureMessages() => messages.ToList();
    }

    public partial class FailureHandlingOptions
    {
        internal IFailuresPreprocessor? Preprocessor { get; private set; }
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { Preprocessor = preprocessor; return this; }
    }

    public partial class Transaction
    {
        private FailureHandlingOptions failureHandlingOptions = new FailureHandlingOptions();
        public FailureHandlingOptions GetFailureHandlingOptions() => failureHandlingOptions;
        public void SetFailureHandlingOptions(FailureHandlingOptions options) { failureHandlingOptions = options; }
    }
}

namespace Autodesk.Revit.UI
{
    public partial class UIDocument
    {
        /// <summary>
        /// A posted Duct command as the user carries it out: the user clicks the caller's queued points, up to Esc, and the
        /// ducts run from point to point, like the selected duct (its type, level and height), or of the default type on the
        /// view's level when none is selected. The ids of the ducts come back.
        /// </summary>
        internal List<ElementId> DrawDucts()
        {
            var points = new List<XYZ>();
            while (Selection.Picks.Count > 0 && Selection.Picks.Peek() is XYZ) points.Add((XYZ)Selection.Picks.Dequeue());
            var ducts = new List<ElementId>();
            if (points.Count < 2) return ducts;
            var template = Selection.GetElementIds().Select(Document.GetElement).OfType<Duct>().FirstOrDefault();
            var typeId = template?.TypeId ?? Document.GetDefaultElementTypeId(ElementTypeGroup.DuctType);
            var level = template?.ReferenceLevel ?? ActiveView!.GenLevel!;
            double z = template != null ? ((LocationCurve)template.Location!).Curve.GetEndPoint(0).Z : level.Elevation;
            using var transaction = new Transaction(Document, "Duct");
            transaction.Start();
            for (int i = 1; i < points.Count; i++)
                ducts.Add(Duct.Create(Document, ElementId.InvalidElementId, typeId, level.Id,
                    new XYZ(points[i - 1].X, points[i - 1].Y, z), new XYZ(points[i].X, points[i].Y, z)).Id);
            transaction.Commit();
            return ducts;
        }
    }

    public enum TaskDialogIcon { TaskDialogIconWarning = 1 }

    [Flags]
    public enum TaskDialogCommonButtons { Close = 32 }

    public enum TaskDialogResult { Close = 8 }

    /// <summary>Revit's message box. The user answers with its default button.</summary>
    public partial class TaskDialog
    {
        public TaskDialog(string title) { Title = title; }
        public string Title { get; }
        public TaskDialogIcon MainIcon { get; set; }
        public string MainInstruction { get; set; } = "";
        public string MainContent { get; set; } = "";
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogResult DefaultButton { get; set; }

        public TaskDialogResult Show() => DefaultButton;
    }
}
