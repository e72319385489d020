// Stand-in for Revit's UI API (RevitAPIUI): the ribbon, the session's UIApplication and UIDocument, the user's picks and external events.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public partial class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    /// <summary>What Revit hands the add-in at start-up. The host builds it around its session's UIApplication.</summary>
    public partial class UIControlledApplication
    {
        private static readonly Dictionary<string, List<RibbonPanel>> panels = new Dictionary<string, List<RibbonPanel>>();

        public UIControlledApplication(UIApplication session)
        {
            ExternalEvent.Session = session;
            ControlledApplication = new ControlledApplication(session.Application);
        }

        public ControlledApplication ControlledApplication { get; }

        public void CreateRibbonTab(string tabName)
        {
            if (panels.ContainsKey(tabName))
                throw new ArgumentException("A tab with this name already exists: " + tabName);
            panels[tabName] = new List<RibbonPanel>();
            Autodesk.Windows.ComponentManager.Ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Name = tabName });
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            if (!panels.TryGetValue(tabName, out var list))
                throw new ArgumentException("No tab with this name: " + tabName);
            return list.ToList();
        }

        /// <summary>
        /// No check is made for a panel of the same name on the tab; Revit throws ArgumentException
        /// for one.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!panels.TryGetValue(tabName, out var list))
                throw new ArgumentException("No tab with this name: " + tabName);
            var panel = new RibbonPanel(tabName, panelName);
            list.Add(panel);
            Autodesk.Windows.ComponentManager.Ribbon.Tabs.First(t => t.Name == tabName).Panels.Add(panel.AdWindowsPanel);
            return panel;
        }
    }

    public partial class RibbonPanel
    {
        private readonly Autodesk.Windows.RibbonPanel ribbonPanel;
        private readonly List<RibbonItem> items = new List<RibbonItem>();
        private readonly string tabName;

        internal RibbonPanel(string tabName, string name)
        {
            this.tabName = tabName;
            Name = name;
            ribbonPanel = new Autodesk.Windows.RibbonPanel();
            ribbonPanel.Source.Title = name;
        }

        internal Autodesk.Windows.RibbonPanel AdWindowsPanel => ribbonPanel;
        public string Name { get; set; }

        public RibbonItem AddItem(PushButtonData data)
        {
            var button = new PushButton(data);
            items.Add(button);
            ribbonPanel.Source.Items.Add(new Autodesk.Windows.RibbonItem
            {
                Id = "CustomCtrl_%CustomCtrl_%" + tabName + "%" + Name + "%" + data.Name,
                Text = data.Text
            });
            return button;
        }

        public IList<RibbonItem> GetItems() => items.ToList();
    }

    public partial class PushButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            // The assemblyName argument is ignored, whereas Revit's PushButtonData stores it as
            // AssemblyName and loads the command class from that assembly.
            Name = name;
            Text = text;
            ClassName = className;
        }
        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; } = "";
        public string ClassName { get; set; }
        public System.Windows.Media.ImageSource? Image { get; set; }
        public System.Windows.Media.ImageSource? LargeImage { get; set; }
        public System.Windows.Media.ImageSource? ToolTipImage { get; set; }
    }

    public abstract partial class RibbonItem
    {
        public string ItemText { get; set; } = "";
    }

    public partial class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data)
        {
            ItemText = data.Text;
            ClassName = data.ClassName;
        }
        public string ClassName { get; }
    }

    public partial class UIApplication
    {
        public UIApplication(Application application) { Application = application; }
        public Application Application { get; }
        private UIDocument? activeUIDocument;

        /// <summary>The document open in the session; the host sets it.</summary>
        public UIDocument? ActiveUIDocument
        {
            get => activeUIDocument;
            // The host sets the active document here, which also ties that UIDocument back to this
            // session; in Revit this property is read-only.
            set { activeUIDocument = value; if (value != null) value.Application = this; }
        }
    }

    public partial class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        public UIApplication? Application { get; internal set; }
        public Selection.Selection Selection { get; } = new Selection.Selection();
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    /// <summary>
    /// A raised event is queued; the host runs the queue with its session's UIApplication, one handler after
    /// the other, as Revit does when it is idle. An event raised while a handler runs waits for it to return.
    /// When the queue is done, Revit carries out the command posted meanwhile and goes idle.
    /// </summary>
    public partial class ExternalEvent
    {
        internal static UIApplication? Session { get; set; }
        private static readonly Queue<IExternalEventHandler> pending = new Queue<IExternalEventHandler>();
        private static bool running;
        private readonly IExternalEventHandler handler;

        private ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        /// <summary>
        /// Raise runs the queued handlers at once on the calling thread and returns nothing, unless
        /// a handler is already running. Revit's Raise returns an ExternalEventRequest right away
        /// and calls Execute later, when Revit is idle. A handler raised twice here is queued
        /// twice, where Revit answers Pending.
        /// </summary>
        public void Raise()
        {
            lock (pending)
            {
                pending.Enqueue(handler);
                if (running) return;
                running = true;
            }
            var context = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                while (true)
                {
                    IExternalEventHandler next;
                    lock (pending)
                    {
                        if (pending.Count == 0) { running = false; break; }
                        next = pending.Dequeue();
                    }
                    next.Execute(Session ?? throw new InvalidOperationException("Revit has not started."));
                }
                Session?.Idle();
            }
            catch
            {
                lock (pending) { running = false; }
                throw;
            }
            finally
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing = 0, Element = 1 }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    /// <summary>
    /// The user's part: the caller queues what the user picks, elements or points, in order. When the queue
    /// runs out, or an exception is queued, the pick ends as Esc does.
    /// </summary>
    public partial class Selection
    {
        private ICollection<ElementId> selected = new List<ElementId>();

        public Queue<object> Picks { get; } = new Queue<object>();

        private object Next()
        {
            if (Picks.Count == 0) throw new Autodesk.Revit.Exceptions.OperationCanceledException();
            object pick = Picks.Dequeue();
            if (pick is Exception ex) throw ex;
            return pick;
        }

        public Reference PickObject(ObjectType objectType, ISelectionFilter? selectionFilter, string statusPrompt = "")
        {
            while (true)
            {
                // objectType is ignored, so only queued elements can be picked; Revit also picks
                // faces, edges or points for other object types. AllowReference is never called
                // here.
                if (Next() is Element element && (selectionFilter == null || selectionFilter.AllowElement(element)))
                    return new Reference(element);
            }
        }

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter? selectionFilter = null, string statusPrompt = "")
        {
            var result = new List<Reference>();
            while (Picks.Count > 0 && Picks.Peek() is Element element)
            {
                Picks.Dequeue();
                if (selectionFilter == null || selectionFilter.AllowElement(element))
                    result.Add(new Reference(element));
            }
            if (result.Count == 0) Next();
            return result;
        }

        /// <summary>The elements the user encloses in a rectangle: the elements queued next.</summary>
        public IList<Element> PickElementsByRectangle(string statusPrompt = "")
        {
            var result = new List<Element>();
            while (Picks.Count > 0 && Picks.Peek() is Element element) result.Add((Element)Picks.Dequeue());
            if (result.Count == 0) Next();
            return result;
        }

        public XYZ PickPoint(string statusPrompt = "") => Next() as XYZ ?? throw new Autodesk.Revit.Exceptions.OperationCanceledException();

        public void SetElementIds(ICollection<ElementId> elementIds) { selected = elementIds.ToList(); }
        public ICollection<ElementId> GetElementIds() => selected.ToList();
    }
}

namespace Autodesk.Revit.UI.Events
{
    public partial class IdlingEventArgs : EventArgs { }
}
