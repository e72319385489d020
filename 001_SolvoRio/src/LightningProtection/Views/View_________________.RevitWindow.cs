namespace LightningProtection.Views
{
    public partial class View_РасчетЗаземления
    {
        /// <summary>Revit's main window; the command sets it before it shows the window.</summary>
        public static IntPtr REVIT_WINDOW { get; set; }
    }
}
