// Namespaces that using directives of the add-in name and that hold nothing the add-in uses.
namespace Autodesk.Revit.DB.ExtensibleStorage { }
