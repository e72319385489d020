// Namespaces that using directives of the add-in name and that hold nothing the add-in uses.
namespace Autodesk.Revit.DB.Electrical { }
namespace Autodesk.Revit.DB.ExtensibleStorage { }
namespace Autodesk.Revit.DB.Plumbing { }
namespace Autodesk.Revit.DB.Visual { }
namespace Autodesk.Revit.UI.Selection.Event { }
namespace LightningProtection.Class { }
namespace LightningProtection.Classes { }
namespace LightningProtection.Model { }
namespace LightningProtection.RevitCommands { }
namespace LightningProtection.Services { }
namespace LightningProtection.Styles { }
namespace LightningProtection.ViewModels { }
namespace LightningProtection.Views.ViewModel { }
namespace LightningProtection.Views.Windows { }
namespace MeshingGraph.Classes.Extensions { }
namespace Ookii.Dialogs.Wpf { }
namespace RevitAsync.Extensions { }
namespace RevitAsync.Revit.Selection.Enums { }

namespace LightningProtection
{
    /// <summary>Named by a `using static` line; nothing of it is used.</summary>
    public static class InstanceExtensions { }
}
