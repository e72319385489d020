/*
 * WPF user control; its constructor only loads the markup-defined visual tree.
 */
using System.Windows.Controls;

namespace LightningProtection.Views;

public partial class Formula02 : UserControl
{
    public Formula02()
    {
        InitializeComponent();
    }
}
