// Stand-in for Revit's AdWindows (Autodesk.Windows) ribbon and the UIFramework namespace: keeps the tabs, panels and items it is given.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Windows
{
    public static partial class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    public partial class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public partial class RibbonTab
    {
        public string Name { get; set; } = "";
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public partial class RibbonPanel
    {
        public RibbonPanelSource Source { get; } = new RibbonPanelSource();
        public System.Windows.Media.Brush? CustomPanelBackground { get; set; }

        public RibbonItem? FindItem(string id, bool searchInSubPanels) => Source.Items.FirstOrDefault(i => i.Id == id);
    }

    public partial class RibbonPanelSource
    {
        public string Title { get; set; } = "";
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public partial class RibbonItem
    {
        public string Id { get; set; } = "";
        public string Text { get; set; } = "";
    }
}

namespace UIFramework
{
    // Revit's UIFramework assembly; the add-in only imports the namespace.
    internal static partial class Namespace { }
}
