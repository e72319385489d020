using System;

namespace LightningProtection.Views
{
    public partial class View_РасчетЗонЗащиты
    {
        /// <summary>
        /// Revit's main window; the command sets it before the window opens.
        /// </summary>
        public static IntPtr REVIT_WINDOW { get; set; }
    }
}
