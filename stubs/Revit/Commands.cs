// Stand-in for the session around a command (Autodesk.Revit.UI, .DB, .DB.Events): posted commands and what the user draws in
// them, the Idling and DocumentChanged events, task dialogs and the failure handling of transactions.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        /// <summary>Raised after each committed transaction, with the ids of the elements it created.</summary>
        public event EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>? DocumentChanged;

        internal void RaiseDocumentChanged(Document document, ICollection<ElementId> added) =>
            DocumentChanged?.Invoke(this, new Autodesk.Revit.DB.Events.DocumentChangedEventArgs(document, added));
    }
}

namespace Autodesk.Revit.DB.Events
{
    public partial class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document document;
        private readonly List<ElementId> added;
        internal DocumentChangedEventArgs(Document document, ICollection<ElementId> added) { this.document = document; this.added = added.ToList(); }
        public Document GetDocument() => document;
        public ICollection<ElementId> GetAddedElementIds() => added.ToList();
    }
}

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        /// <summary>The session's application; set when the document is opened in it.</summary>
        public Autodesk.Revit.ApplicationServices.Application? Application { get; internal set; }
    }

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
    public enum PostableCommand { Duct = 33003, Ductrouting_prefix = 33004, FilledRegion = 32783 }

    public partial class RevitCommandId
    {
        private RevitCommandId(PostableCommand command) { Command = command; }
        internal PostableCommand Command { get; }
        public static RevitCommandId LookupPostableCommandId(PostableCommand postableCommand) => new RevitCommandId(postableCommand);
    }

    public partial class UIApplication
    {
        private RevitCommandId? posted;

        /// <summary>Raised when Revit is idle, that is when no command runs.</summary>
        public event EventHandler<Events.IdlingEventArgs>? Idling;

        /// <summary>Queues the command: Revit runs it once the API call that posted it has returned.</summary>
        public void PostCommand(RevitCommandId commandId) { posted = commandId; }

        /// <summary>
        /// The host after an add-in's call has returned (a stand-in call): it runs the command posted, with what the
        /// user draws in it coming from the caller's picks, then, with no command running, raises Idling.
        /// </summary>
        public void Idle()
        {
            var command = posted;
            posted = null;
            if (command != null) ActiveUIDocument?.Run(command.Command);
            Idling?.Invoke(this, new Events.IdlingEventArgs());
        }
    }

    public partial class UIDocument
    {
        public UIApplication? Application { get; internal set; }

        /// <summary>
        /// A posted command as the user carries it out. The user clicks the caller's queued points, up to Esc. FilledRegion:
        /// the points are the corners of the region's boundary. Duct: the ducts run from point to point,
        /// like the selected duct (its type, level and height), or of the default type on the view's level when none is selected.
        /// </summary>
        internal void Run(PostableCommand command)
        {
            var points = new List<XYZ>();
            while (Selection.Picks.Count > 0 && Selection.Picks.Peek() is XYZ) points.Add((XYZ)Selection.Picks.Dequeue());
            if (points.Count < (command == PostableCommand.FilledRegion ? 3 : 2)) return;
            using var transaction = new Transaction(Document, command.ToString());
            transaction.Start();
            if (command == PostableCommand.FilledRegion)
            {
                var loop = new CurveLoop();
                for (int i = 0; i < points.Count; i++) loop.Append(Line.CreateBound(points[i], points[(i + 1) % points.Count]));
                Document.AddCreated(new FilledRegion(new List<CurveLoop> { loop }));
            }
            else
            {
                var template = Selection.GetElementIds().Select(Document.GetElement).OfType<Duct>().FirstOrDefault();
                var typeId = template?.TypeId ?? Document.GetDefaultElementTypeId(ElementTypeGroup.DuctType);
                var level = template?.ReferenceLevel ?? ActiveView!.GenLevel!;
                double z = template != null ? ((LocationCurve)template.Location!).Curve.GetEndPoint(0).Z : level.Elevation;
                for (int i = 1; i < points.Count; i++)
                    Duct.Create(Document, ElementId.InvalidElementId, typeId, level.Id,
                        new XYZ(points[i - 1].X, points[i - 1].Y, z), new XYZ(points[i].X, points[i].Y, z));
            }
            transaction.Commit();
        }
    }

    public enum TaskDialogIcon { TaskDialogIconNone = 0, TaskDialogIconWarning = 1 }

    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8 }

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

namespace Autodesk.Revit.UI.Selection
{
    public partial class Selection
    {
        public ICollection<ElementId> GetElementIds() => selected.ToList();
    }
}
