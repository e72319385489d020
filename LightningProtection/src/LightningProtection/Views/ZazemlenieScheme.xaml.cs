/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace LightningProtection.Views
{
    public partial class ZazemlenieScheme : UserControl
    {
        public ZazemlenieScheme()
        {
            InitializeComponent();
        }
    }
}
