// Namespaces that using directives of the add-in name and that hold nothing the add-in uses.
namespace Autodesk.Revit.DB.Architecture { }
namespace Autodesk.Revit.DB.Electrical { }
namespace Autodesk.Revit.DB.ExtensibleStorage { }
namespace Autodesk.Revit.DB.Plumbing { }
namespace Autodesk.Revit.DB.Structure { }
namespace Autodesk.Revit.DB.Visual { }
namespace LightningProtection.Classes { }
namespace LightningProtection.Models { }
namespace LightningProtection.ViewModels { }
namespace MeshingGraph.Classes.Extensions { }
namespace Ookii.Dialogs.Wpf { }
namespace Autodesk.Revit.DB.Plumbing { }
namespace LightningProtection.Views.ViewModel { }
namespace LightningProtection.Views.Windows { }
