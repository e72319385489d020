// Stand-in for Revit's views and sketching (Autodesk.Revit.DB, .UI): plan and 3D views, filled regions, a posted command carried
// out with what the user draws (a filled region, ducts), and the DocumentChanged and Idling events that follow it.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.DB
{
    public partial class ViewPlan : View { }

    public partial class View3D : View { }

    /// <summary>A region drawn in a view: its boundary loops, the first one outside.</summary>
    public partial class FilledRegion : Element
    {
        private readonly List<CurveLoop> boundaries;
        internal FilledRegion(IEnumerable<CurveLoop> boundaries) { this.boundaries = boundaries.ToList(); }

        public IList<CurveLoop> GetBoundaries() => boundaries.ToList();

        /// <summary>The box around the boundary's curves (as polygons).</summary>
        public BoundingBoxXYZ get_BoundingBox(View? view) => BoundingBoxXYZ.Around(boundaries.SelectMany(l => l.Polygon()).ToList());
    }
}

namespace Autodesk.Revit.DB.Events
{
    public partial class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document document;
        private readonly ICollection<ElementId> added;
        internal DocumentChangedEventArgs(Document document, ICollection<ElementId> added) { this.document = document; this.added = added; }

        public Document GetDocument() => document;
        public ICollection<ElementId> GetAddedElementIds() => added.ToList();
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        /// <summary>Raised after a change to a document; the stand-in raises it for the changes posted commands make.</summary>
        public event EventHandler<DocumentChangedEventArgs>? DocumentChanged;

        internal void OnDocumentChanged(Document document, ICollection<ElementId> added) =>
            DocumentChanged?.Invoke(this, new DocumentChangedEventArgs(document, added));
    }
}

namespace Autodesk.Revit.UI
{
    public enum PostableCommand { FilledRegion = 1, RectangularFilledRegion = 2, Duct = 3, Ductrouting_prefix = 4 }

    public partial class RevitCommandId
    {
        private RevitCommandId(PostableCommand command) { Command = command; }
        internal PostableCommand Command { get; }

        public static RevitCommandId LookupPostableCommandId(PostableCommand postableCommand) => new RevitCommandId(postableCommand);
    }

    public partial class UIApplication
    {
        private RevitCommandId? posted;

        public event EventHandler<IdlingEventArgs>? Idling;

        /// <summary>The command runs once the add-in's code has returned.</summary>
        public void PostCommand(RevitCommandId commandId) { posted = commandId; }

        /// <summary>Revit's turn after the add-in's code (the host calls it when a command returns): it carries out the posted command, then raises Idling.</summary>
        public void Idle()
        {
            var command = posted;
            posted = null;
            if (command != null) Run(command);
            Idling?.Invoke(this, new IdlingEventArgs());
        }

        /// <summary>
        /// A Duct command: the ducts the user draws (UIDocument.DrawDucts). A filled region command: the user sketches the boundary in the active view, the next pick being the
        /// sketch's loop; any other pick, or none, is Esc and leaves the document as it was.
        /// </summary>
        private void Run(RevitCommandId command)
        {
            if (command.Command is PostableCommand.Duct or PostableCommand.Ductrouting_prefix)
            {
                var ducts = ActiveUIDocument?.DrawDucts();
                if (ducts?.Count > 0) Application.OnDocumentChanged(ActiveUIDocument!.Document, ducts);
                return;
            }
            var picks = ActiveUIDocument?.Selection.Picks;
            if (picks == null || picks.Count == 0 || picks.Peek() is not CurveLoop loop) return;
            picks.Dequeue();
            var document = ActiveUIDocument!.Document;
            FilledRegion region;
            using (var transaction = new Transaction(document, command.Command.ToString()))
            {
                transaction.Start();
                region = document.AddCreated(new FilledRegion(new[] { loop }));
                transaction.Commit();
            }
            Application.OnDocumentChanged(document, new List<ElementId> { region.Id });
        }
    }
}
