using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Example
{
    /// <summary>
    /// Revit's part and no more: reads LightningProtection.addin, loads the assembly it names, calls
    /// OnStartup of its application class with the host stand-in, raises ApplicationInitialized as Revit does once
    /// started, prints the tab, panels and buttons with the command class of each, and runs the command of the
    /// button whose text is given.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // The add-in's update check goes to the local update server (stubs/UpdateServer) unless the environment names one.
            if (Environment.GetEnvironmentVariable("LIGHTNINGPROTECTION_UPDATE_SERVER") == null)
                Environment.SetEnvironmentVariable("LIGHTNINGPROTECTION_UPDATE_SERVER", "http://127.0.0.1:5080/api");
            string folder = AppContext.BaseDirectory;
            XElement addIn = XDocument.Load(System.IO.Path.Combine(folder, "LightningProtection.addin")).Root!.Element("AddIn")!;
            Assembly assembly = Assembly.LoadFrom(System.IO.Path.Combine(folder, addIn.Element("Assembly")!.Value));
            var application = (IExternalApplication)Activator.CreateInstance(assembly.GetType(addIn.Element("FullClassName")!.Value, true)!)!;

            var session = new UIApplication(new Autodesk.Revit.ApplicationServices.Application())
            {
                ActiveUIDocument = new UIDocument(new Document("Project1"))
            };
            var controlled = new UIControlledApplication(session);
            Console.WriteLine("OnStartup: " + application.OnStartup(controlled));
            controlled.ControlledApplication.RaiseApplicationInitialized();

            PushButton? chosen = null;
            foreach (Autodesk.Windows.RibbonTab tab in Autodesk.Windows.ComponentManager.Ribbon.Tabs)
            {
                Console.WriteLine(tab.Name);
                foreach (Autodesk.Revit.UI.RibbonPanel panel in controlled.GetRibbonPanels(tab.Name))
                {
                    Console.WriteLine("  [" + panel.Name + "]");
                    foreach (PushButton button in panel.GetItems().OfType<PushButton>())
                    {
                        string text = button.ItemText.Replace("\n", " ").Replace("  ", " ");
                        Console.WriteLine($"    {text} -> {button.ClassName}");
                        if (args.Length > 0 && text == args[0]) chosen = button;
                    }
                }
            }
            if (args.Length == 0) return 0;
            if (chosen == null)
            {
                Console.WriteLine("No button reads: " + args[0]);
                return 1;
            }

            // Revit's UI thread runs a message loop: the command's modeless windows live in it until closed.
            var windows = new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnLastWindowClose };
            var command = (IExternalCommand)Activator.CreateInstance(assembly.GetType(chosen.ClassName, true)!)!;
            string message = "";
            Console.WriteLine(chosen.ClassName + ": " + command.Execute(new ExternalCommandData(session), ref message, new ElementSet()) + " " + message);
            if (windows.Windows.Count > 0) windows.Run();
            return 0;
        }
    }
}
