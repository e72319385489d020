using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

// The host and RevitTask keep one session per process, as Revit does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LightningProtection.Tests
{
    /// <summary>Does Revit's part for a test: a session with the document open, and RevitTask started as AppMain starts it.</summary>
    internal static class Host
    {
        /// <summary>WPF does not run here: the add-in's request for PresentationFramework or PresentationCore gets the test shim.</summary>
        [ModuleInitializer]
        internal static void LoadWpfShim()
        {
            AssemblyLoadContext.Default.Resolving += (context, name) => name.Name is "PresentationFramework" or "PresentationCore"
                ? context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"))
                : null;
        }

        public static UIApplication Open(Document document)
        {
            var session = new UIApplication(new Autodesk.Revit.ApplicationServices.Application())
            {
                ActiveUIDocument = new UIDocument(document)
            };
            RevitAsync.RevitTask.Initialize(new UIControlledApplication(session));
            return session;
        }

        /// <summary>Answers the questions the add-in asks through WPF's MessageBox (the shim's answer: "Yes", "No"...).</summary>
        public static void Answer(string result)
        {
            var messageBox = Type.GetType("System.Windows.MessageBox, PresentationFramework", true)!;
            var answer = Enum.Parse(Type.GetType("System.Windows.MessageBoxResult, PresentationFramework", true)!, result);
            messageBox.GetProperty("Answer")!.SetValue(null, answer);
        }

        /// <summary>Runs a command as Revit does when its button is pressed.</summary>
        public static Result Execute(IExternalCommand command, UIApplication session)
        {
            string message = "";
            return command.Execute(new ExternalCommandData(session), ref message, new ElementSet());
        }

        /// <summary>The document's elements of one class.</summary>
        public static List<T> All<T>(Document document) => new FilteredElementCollector(document).OfClass(typeof(T)).Cast<T>().ToList();

        /// <summary>Runs a change to the model inside a transaction, as the user's earlier work left it.</summary>
        public static void Change(Document document, Action change)
        {
            using var transaction = new Transaction(document, "setup");
            transaction.Start();
            change();
            transaction.Commit();
        }
    }
}
