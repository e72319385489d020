// Stand-in for Revit's application services, events, command attributes and exceptions.
using System;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        public string Username { get; set; } = Environment.UserName;
        public string VersionNumber { get; set; } = "2025";
    }

    public partial class ControlledApplication
    {
        internal ControlledApplication(Application application) { Application = application; }
        internal Application Application { get; }

        public event EventHandler<Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs>? ApplicationInitialized;

        /// <summary>The host raises it once Revit has started, after the add-ins' OnStartup; the sender is the session's Application.</summary>
        public void RaiseApplicationInitialized() => ApplicationInitialized?.Invoke(Application, new Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs());
    }
}

namespace Autodesk.Revit.DB.Events
{
    public partial class ApplicationInitializedEventArgs : EventArgs { }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual = 1 }
    public enum RegenerationOption { Manual = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    /// <summary>The user pressed Esc during a pick.</summary>
    public partial class OperationCanceledException : System.OperationCanceledException { }

    /// <summary>The document was changed with no transaction open.</summary>
    public partial class ModificationOutsideTransactionException : System.InvalidOperationException
    {
        public ModificationOutsideTransactionException() : base("Modification of the document outside a transaction.") { }
    }
}
