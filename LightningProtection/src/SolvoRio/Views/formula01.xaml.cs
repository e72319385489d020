/*
 * Code-behind for a WPF user control whose constructor only loads the XAML-defined layout through
 * InitializeComponent; it defines no other behaviour.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows;
using RevitAsync;
using RevitAsync.Interfaces;
using SolvoRio.Handlers;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace SolvoRio.Views
{
    public partial class Formula01 : System.Windows.Controls.UserControl
    {
        public Formula01()
        {
            InitializeComponent();
        }
    }
}
