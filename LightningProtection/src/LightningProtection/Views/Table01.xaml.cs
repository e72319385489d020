/*
 * WPF user control whose constructor builds the visual tree declared in its XAML.
 */
using System.Windows.Controls;

namespace LightningProtection.Views;

public partial class Table01 : UserControl
{
    public Table01()
    {
        InitializeComponent();
    }
}
