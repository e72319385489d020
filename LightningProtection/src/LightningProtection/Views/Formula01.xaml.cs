/*
 * WPF user control whose constructor builds its XAML-declared content via InitializeComponent.
 */
using System.Windows.Controls;

namespace LightningProtection.Views;

public partial class Formula01 : UserControl
{
    public Formula01()
    {
        InitializeComponent();
    }
}
