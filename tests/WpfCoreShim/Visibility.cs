// Test shim of WPF's Visibility: view-models hold it to show or hide hints, and a class with such a field cannot
// even load without it. The tests load it in place of PresentationCore.
namespace System.Windows
{
    public enum Visibility { Visible = 0, Hidden = 1, Collapsed = 2 }
}
