/*
 * Code-behind for the earthing scheme user control. Its constructor loads the XAML layout through
 * InitializeComponent, and it adds no logic of its own.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows;
using System.Windows.Controls;
using RevitAsync;
using RevitAsync.Interfaces;
using SolvoRio.Handlers;
using SolvoRio.Models;
using Autodesk.Revit.DB.Electrical;

namespace SolvoRio.Views
{
    /// <summary>
    /// Схемы заземления молниезащиты 
    /// </summary>
    public partial class ZazemlenieScheme : System.Windows.Controls.UserControl
    {
        public ZazemlenieScheme()
        {
            InitializeComponent();
        }
    }
}
