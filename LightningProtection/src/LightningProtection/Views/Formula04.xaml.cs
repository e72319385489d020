/*
 * WPF user control; construction just runs InitializeComponent to build its XAML content.
 */
using System.Windows.Controls;

namespace LightningProtection.Views;

public partial class Formula04 : UserControl
{
    public Formula04()
    {
        InitializeComponent();
    }
}
