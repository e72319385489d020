/*
 * WPF user control whose constructor loads its XAML layout and nothing else.
 */
using System.Windows.Controls;

namespace LightningProtection.Views;

public partial class Formula03 : UserControl
{
    public Formula03()
    {
        InitializeComponent();
    }
}
